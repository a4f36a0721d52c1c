/*
 * Each text key's value is its own constant name, while each image key is an embedded file name.
 */
namespace DRAVEVIO.Robotics.Tps.Resources
{
	/// <summary>
	/// Keys of the pendant's common texts and images, for TpsResourceManager.GetString and GetImage.
	/// </summary>
	public class TpsResourceKeys
	{
		/// <summary>
		/// Text keys need no extension; when the resource set has no text for a key, GetString
		/// returns the key itself.
		/// </summary>
		public const string TPSQS_TXT_LEADTHRUON = "TPSQS_TXT_LEADTHRUON";
		public const string TPSQS_TXT_LEADTHRUOFF = "TPSQS_TXT_LEADTHRUOFF";
		public const string TPSQS_TXT_LEADTHRUON_ERROR = "TPSQS_TXT_LEADTHRUON_ERROR";
		public const string TPSQS_SELROB_CAPT = "TPSQS_SELROB_CAPT";
		public const string TPSQS_SELMANI_CAPT = "TPSQS_SELMANI_CAPT";
		public const string TPSQS_LEADTHROUGH_INSIDE = "TPSQS_LEADTHROUGH_INSIDE";
		public const string TPSQS_LEADTHROUGH_TITLE = "TPSQS_LEADTHROUGH_TITLE";
		public const string TPSRM_NOROBMANIPOS = "TPSRM_NOROBMANIPOS";
		/// <summary>
		/// The .gif ending matters because GetImage matches a whole embedded resource name or its
		/// ending after a dot, ignoring case; the lead-through quick bar entry picks the ON or OFF
		/// pair from the motion server's switch state.
		/// </summary>
		public const string TPSQS_BMP_LEADTHRAUGHON_UP = "TPSQS_BMP_LEADTHRAUGHON_UP.gif";
		public const string TPSQS_BMP_LEADTHRAUGHON_DOWN = "TPSQS_BMP_LEADTHRAUGHON_DOWN.gif";
		public const string TPSQS_BMP_LEADTHRAUGHOFF_UP = "TPSQS_BMP_LEADTHRAUGHOFF_UP.gif";
		public const string TPSQS_BMP_LEADTHRAUGHOFF_DOWN = "TPSQS_BMP_LEADTHRAUGHOFF_DOWN.gif";
	}
}
