namespace ImageStoreNET.Classes.Data {
    /// <summary>
    /// The identities of an album that DataFactory.GetAlbumIdentities returns.
    /// </summary>
    public enum IdentityType {
        /// <summary>
        /// The user who owns a personal album.
        /// </summary>
        Owner = 1,

        /// <summary>
        /// The users and groups with the Administer right on the album.
        /// </summary>
        Admin = 2
    }
}
