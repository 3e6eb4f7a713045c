/*
 * Reports whether a target reader was found and whether it requires verification.
 */
namespace DorneLio.Core.Entity
{
	public struct TargetPeripheralResult
	{
		public bool wasPeripheralFound;
		public bool doesRequiresVerification;
	}
}
