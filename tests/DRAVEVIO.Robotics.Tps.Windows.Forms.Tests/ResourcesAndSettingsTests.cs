/*
 * Tests that images are cached by name, that string lookups fall back, and that settings survive a
 * round trip through their file.
 */
using System.IO;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Settings;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms.Tests
{
	[TestClass]
	public class ResourcesAndSettingsTests
	{
		[TestMethod]
		public void AnImageNameGivesTheSameImageEachTime()
		{
			// Views compare a button's image with GetImage by reference to read its state.
			TpsResourceManager rm = new TpsResourceManager();
			// The same image object is expected even from a second manager, so the cache is shared
			// across instances. An unknown name gives null rather than an exception.
			Assert.IsNotNull(rm.GetImage("tpu-information32.gif"));
			Assert.AreSame(rm.GetImage("tpu-information32.gif"), new TpsResourceManager().GetImage("tpu-information32.gif"));
			Assert.IsNull(rm.GetImage("no-such-image.gif"));
		}

		[TestMethod]
		public void APartsTextsFallBackToTheCommonTextsThenToTheKey()
		{
			// Reads a part's own string table from the test assembly. A key missing there falls
			// back to the common texts, and then to the key itself.
			TpsResourceManager rm = new TpsResourceManager("Part.strings", typeof(ResourcesAndSettingsTests).Assembly);
			Assert.AreEqual("Cancel", rm.GetString("COMMON_TXT_CANCEL"));
			Assert.AreEqual("NO_SUCH_KEY", rm.GetString("NO_SUCH_KEY"));
		}

		[TestMethod]
		public void SettingsAreStoredInTheFileAndMissingOnesReadAsNull()
		{
			string path = Path.GetTempFileName();
			// GetTempFileName creates the file; deleting it makes the settings start with no file
			// at all.
			File.Delete(path);
			TpsFPSystemSettings settings = new TpsFPSystemSettings(path);
			Assert.IsNull(settings.GetProperty("Programmable Key_1", "type"));
			settings.SetProperty("Programmable Key_1", "type", "Output");
			settings.StoreSettings();

			// A second reader over the same path shows that StoreSettings wrote to disk.
			Assert.AreEqual("Output", new TpsFPSystemSettings(path).GetProperty("Programmable Key_1", "type"));
			File.Delete(path);
		}
	}
}
