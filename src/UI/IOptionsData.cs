/*
 * An options entry that exposes a name, a description and an instance ID.
 */
namespace ObraNex.ENA4.UI {
	public interface IOptionsData {
		string Name { get; }
		string Description { get; }
		int InstanceID { get; }
	}
}
