namespace ObraNex.ENA4.UI
{
	/// <summary>
	/// The action indexes that UI action emitters are invoked with.
	/// </summary>
	public enum ENA4UIAction
	{
		PreviousPanel = 0,
		NextPanel = 1
	}
}
