using System;

namespace DorneLio.Core.Presenter
{
	public struct CredentialValidationResult
	{
		public bool CanMoveToNextfield { get; set; }
		public bool CanAcceptInput { get; set; }
		public bool IsValid { get; set; }
		public Guid Credential { get; set; }
	}

	public class EmailCredPresenter
	{
		const int CredFieldCount = 5;
		public const int FullCredStringLength = 36;
		readonly int[] _maxFieldSizes = {8, 4, 4, 4, 12};
		readonly char[] _validChars = {'a', 'b', 'c', 'd', 'e', 'f', '1', '2', '3', '4', '5', '6', '7', '8', '9', '0'};

		public EmailCredPresenter ()
		{
		}
	}
}
