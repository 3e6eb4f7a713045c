/*
 * Enumerates the outcome of an access request, with Unspecified as the default value.
 */
namespace DorneLio.Core.Presenter
{
	public enum AccessResult
	{
		Unspecified,
		Permitted,
		Denied
	}
}
