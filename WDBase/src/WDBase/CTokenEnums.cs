#region
using System;
#endregion
namespace WDBase
{
	/// <summary>
	/// Converts a token string to an enum value, searching the STokens enum first.
	/// </summary>
	[Serializable]
	public class CTokenEnums
	{
		/// <summary>
		/// Returns an enum value for a valid token.  Make sure the token passed in is valid, otherwise an exception will be thrown.
		/// </summary>
		public static void GetEnumForTokenString_ (string superItemToken, out Enum en)
		{
			// Set first because an out parameter must be assigned before the method can exit,
			// including through the throw.
			en = null;
			// Lists are checked in a fixed order: STokens, UTokens, BTokens, ServerTokens,
			// GeneralTokens. A name defined in more than one list always resolves to the first, so
			// reordering these branches changes results.
			if (Enum.IsDefined(typeof (STokens), superItemToken))
			{
				// IsDefined is case-sensitive, so a name differing only in case falls through to
				// the throw.
				en = (Enum) Enum.Parse(typeof (STokens), superItemToken);
			}
			else if (Enum.IsDefined(typeof (UTokens), superItemToken))
			{
				en = (Enum) Enum.Parse(typeof (UTokens), superItemToken);
			}
			else if (Enum.IsDefined(typeof (BTokens), superItemToken))
			{
				en = (Enum) Enum.Parse(typeof (BTokens), superItemToken);
			}
			else if (Enum.IsDefined(typeof (ServerTokens), superItemToken))
			{
				en = (Enum) Enum.Parse(typeof (ServerTokens), superItemToken);
			}
			else if (Enum.IsDefined(typeof (GeneralTokens), superItemToken))
			{
				en = (Enum) Enum.Parse(typeof (GeneralTokens), superItemToken);
			}
			else
				throw new WDException("Failed to find enum value for token: "+superItemToken);
		}

	} // CTokenEnums
} // WDBase
