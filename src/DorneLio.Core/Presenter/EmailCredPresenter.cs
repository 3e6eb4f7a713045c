/*
 * Validates a credential typed into five hex boxes grouped 8-4-4-4-12. A single box may also hold
 * the whole 36-character dashed form, as when pasted. Each edit yields whether the box accepts
 * input, whether focus may advance, and, once complete, the parsed Guid.
 */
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

		/// <summary>
		/// Checks the hex boxes after the box at fieldIdx was edited (-1: no box is current, as for a link).
		/// </summary>
		public CredentialValidationResult ValidateCredInput(string[] fields, int fieldIdx)
		{
			var result = new CredentialValidationResult { Credential = Guid.Empty };
			// The current box is null when fieldIdx is -1 or past the array; only the all-boxes
			// check then applies.
			string current = (fieldIdx >= 0 && fieldIdx < fields.Length) ? (fields[fieldIdx] ?? "") : null;
			bool currentIsWholeCred = current != null && IsWholeCredential(current);

			// The upper bound guards _maxFieldSizes when more than five boxes are passed. For
			// example, "1a2b3c4d" in box 0 fits the limit of 8 and lets focus advance.
			if (current != null && fieldIdx < CredFieldCount)
			{
				result.CanAcceptInput = currentIsWholeCred ||
					(current.Length <= _maxFieldSizes[fieldIdx] && HasOnlyValidChars(current));
				result.CanMoveToNextfield = result.CanAcceptInput && current.Length >= _maxFieldSizes[fieldIdx];
			}

			if (currentIsWholeCred)
			{
				result.IsValid = true;
				result.Credential = Guid.Parse(current);
			}
			else if (AreAllFieldsComplete(fields))
			{
				result.IsValid = true;
				result.Credential = Guid.Parse(string.Join("-", fields));
			}
			return result;
		}

		private bool AreAllFieldsComplete(string[] fields)
		{
			if (fields.Length != CredFieldCount)
			{
				return false;
			}
			for (int idx = 0; idx < CredFieldCount; idx++)
			{
				// Each box must be exactly its size and hex. An empty or short box fails, so no
				// Guid is parsed until every box is full.
				if (fields[idx] == null || fields[idx].Length != _maxFieldSizes[idx] || !HasOnlyValidChars(fields[idx]))
				{
					return false;
				}
			}
			return true;
		}

		private bool IsWholeCredential(string text)
		{
			// The lengths 8+4+4+4+12 plus four dashes make 36; splitting on '-' reuses the per-box
			// check.
			return text.Length == FullCredStringLength && AreAllFieldsComplete(text.Split('-'));
		}

		private bool HasOnlyValidChars(string text)
		{
			foreach (char c in text)
			{
				// Characters are lowercased first, so uppercase A to F are accepted too.
				if (Array.IndexOf(_validChars, char.ToLowerInvariant(c)) < 0)
				{
					return false;
				}
			}
			return true;
		}
	}
}
