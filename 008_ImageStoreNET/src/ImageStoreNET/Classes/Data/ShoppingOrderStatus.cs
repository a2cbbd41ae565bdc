namespace ImageStoreNET.Classes.Data {
	/// <summary>
	/// The states of an order (the ids of IS_OrderStatus).
	/// </summary>
	public enum ShoppingOrderStatus {
		/// <summary>
		/// The order is being filled by the user.
		/// </summary>
		Open = 1,
		/// <summary>
		/// The order is sent and waits for the shopping job.
		/// </summary>
		Processing = 2,
		/// <summary>
		/// The files are packed and a CD is to be sent.
		/// </summary>
		Delivering = 3,
		/// <summary>
		/// The order is delivered.
		/// </summary>
		Finished = 4
	}
}
