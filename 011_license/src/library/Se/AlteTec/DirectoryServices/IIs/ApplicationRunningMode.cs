namespace Se.AlteTec.DirectoryServices.IIs
{
	/// <summary>
	/// Where IIS runs an application (the AppIsolated property): in its own process, in one of its own, or in the pool.
	/// </summary>
	public enum ApplicationRunningMode
	{
		ApplicationRunningInProcess = 0,
		ApplicationRunningOutOfProcess = 1,
		ApplicationRunningAtIWAMUserAppPool = 2
	}
}
