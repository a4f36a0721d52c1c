/*
 * Keeps two INI-style files in step with broker settings. CreateDownloadConfigFileEntry and
 * DeleteDownloadConfigFileEntry manage numbered keys of the form downloadType_001,
 * downloadType_002 in the "Online" section of the download settings file. A value is added only
 * when it is absent, and removals close the gap they leave. WriteConfigFile rebuilds cbus.ini from
 * scratch out of a master's properties and its slave list. All three methods use only the paths
 * fixed in the constructor, so no call order is needed after construction.
 */
using System;
using System.Collections.Generic;
using RenbeTo.Beltetix.Misc;
using RenbeTo.Beltetix.CBus.Assistant;
using System.Collections;
using System.IO;

namespace RenbeTo.Beltetix.CBus.Broker
{
	// private class
	class CBusConfigFileWriter
	{
		String cBusDir;
		String configFilePath;
		String downloadConfigFilePath;

        private Logging.IAXLogger logger;

		public CBusConfigFileWriter(String resourcePath)
		{
			// Backslashes from resourcePath and the subfolder name are turned into the platform
			// separator, so System.IO can check and create the folder on any OS.
			cBusDir = (resourcePath + @"\_s49CBUS").Replace('\\', Path.DirectorySeparatorChar);
			configFilePath = Path.Combine(cBusDir, "cbus.ini");
            downloadConfigFilePath = resourcePath + @"\@$@$@$@$.set";
            logger = Logging.LoggerFactory.GetLogger("CBusConfigFileWriter");
		}

        /// <summary>
        /// Probes downloadType_001, _002 and so on, and stops at the first key that is empty,
        /// missing or already holds value, then writes value there, so a value is never listed
        /// twice. Example: with X_001=a and X_002=b, adding c writes X_003=c, while adding b just
        /// rewrites X_002. Failures are logged and swallowed.
        /// </summary>
        public void CreateDownloadConfigFileEntry(String downloadType, String value)
        {
            try
            {
                int count = 1;
                string key;
                string sValue;
                do
                {
                    // The counter is zero-padded to three digits, so 1 gives "_001"; from 1000 on
                    // it has four digits.
                    key = String.Format(downloadType + "_{0:d3}", count++);
                    sValue = RenbeTo.Beltetix.Misc.IniFileAccess.GetIniFileString(this.downloadConfigFilePath, "Online", key, "");
                }
                while ((sValue != null) && (sValue != "") && (value.CompareTo(sValue) != 0));

                RenbeTo.Beltetix.Misc.IniFileAccess.WritePrivateProfileString("Online", key, value, this.downloadConfigFilePath);
                logger.Info("CreateDownloadConfigFileEntry - key: " + key + ", entry: " + value + ", path: " + this.downloadConfigFilePath);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// Walks the same keys, removes every entry equal to value and shifts later entries down;
        /// it stops at the first empty key. Example: X_001=a, X_002=b, X_003=a with value a: X_001
        /// becomes b, X_002 becomes a and X_003 is removed; X_001 is rechecked, then X_002 matches
        /// and is removed, leaving X_001=b.
        /// </summary>
        public void DeleteDownloadConfigFileEntry(String downloadType, String value)
        {
            try
            {
                int count = 1;
                string key;
                string sValue;
                do
                {
                    key = String.Format(downloadType + "_{0:d3}", count++);
                    sValue = RenbeTo.Beltetix.Misc.IniFileAccess.GetIniFileString(this.downloadConfigFilePath, "Online", key, "");
                    if (value.CompareTo(sValue) == 0)
                    {
                        // Later entries are moved down one slot, and writing null removes the
                        // last key, so no gap is left.
                        int next = count;
                        string gapKey = key;
                        // next already points one past the matched key, so the first value moved
                        // into the gap is the entry right after it.
                        string nextKey = String.Format(downloadType + "_{0:d3}", next++);
                        string nextValue = RenbeTo.Beltetix.Misc.IniFileAccess.GetIniFileString(this.downloadConfigFilePath, "Online", nextKey, "");
                        while ((nextValue != null) && (nextValue != ""))
                        {
                            RenbeTo.Beltetix.Misc.IniFileAccess.WritePrivateProfileString("Online", gapKey, nextValue, this.downloadConfigFilePath);
                            gapKey = nextKey;
                            nextKey = String.Format(downloadType + "_{0:d3}", next++);
                            nextValue = RenbeTo.Beltetix.Misc.IniFileAccess.GetIniFileString(this.downloadConfigFilePath, "Online", nextKey, "");
                        }
                        RenbeTo.Beltetix.Misc.IniFileAccess.WritePrivateProfileString("Online", gapKey, null, this.downloadConfigFilePath);
                        logger.Info("DeleteDownloadConfigFileEntry: " + key + " in " + this.downloadConfigFilePath);
                        // The same key now holds the next entry and is checked again.
                        count--;
                        sValue = RenbeTo.Beltetix.Misc.IniFileAccess.GetIniFileString(this.downloadConfigFilePath, "Online", key, "");
                    }
                }
                while ((sValue != null) && (sValue != ""));
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

		public Boolean WriteConfigFile(CBusMasterProperties masterProperties, 
            ref object pvaErrorDescriptor)
		{
			// Delete the old file if present
			if (!Directory.Exists(cBusDir))
			{
				Directory.CreateDirectory(cBusDir);
			}

			// Removing the old file means sections left from an earlier, longer slave list cannot
			// survive into the new one.
			if (File.Exists(configFilePath))
			{
				File.Delete(configFilePath);
			}

			// Bits 0 to 4 take the five flags and bits 5 to 7 stay zero; CopyTo puts bit 0 in the
			// lowest bit of the byte. Example: Kzs and UVen set give 1 + 8 = 9, written as
			// "4401,9".
			System.Collections.BitArray bitArray = new BitArray(8);
			bitArray.Set(0, masterProperties.Kzs);
			bitArray.Set(1, masterProperties.Kza);
			bitArray.Set(2, masterProperties.UAus);
			bitArray.Set(3, masterProperties.UVen);
			bitArray.Set(4, masterProperties.Kzv);

			byte[] ctrlWord = new byte[1];
			bitArray.CopyTo(ctrlWord, 0);

			IniFileAccess.WritePrivateProfileString("Master", "NumOfModules",
				masterProperties.Slaves.Count.ToString(), configFilePath);

			IniFileAccess.WritePrivateProfileString("Master", "ModuleCode",
				masterProperties.ModuleCode.ToString(), configFilePath);

			IniFileAccess.WritePrivateProfileString("Master", "SubCode",
				masterProperties.ModuleSubCode.ToString(), configFilePath);

			IniFileAccess.WritePrivateProfileString("Master", "RevisionCode",
				masterProperties.RevisionCode.ToString(), configFilePath);

			// Must match the two Param keys written just below.
			IniFileAccess.WritePrivateProfileString("Master", "NumOfParam",
				"2", configFilePath);    // Static!

			IniFileAccess.WritePrivateProfileString("Master", "Param0",
				"4401," + ctrlWord[0].ToString(), configFilePath);

            IniFileAccess.WritePrivateProfileString("Master", "Param1",
                "4402," + masterProperties.FailSafe.ToString(), configFilePath);


			int count = 0;
			foreach (CBusSlaveProperties slaveProperties in masterProperties.Slaves)
			{
				IniFileAccess.WritePrivateProfileString("Module" + count, "ModuleCode",
					slaveProperties.ModuleCode.ToString(), configFilePath);

				IniFileAccess.WritePrivateProfileString("Module" + count, "SubCode",
					slaveProperties.ModuleSubCode.ToString(), configFilePath);

				IniFileAccess.WritePrivateProfileString("Module" + count, "RevisionCode",
					slaveProperties.RevisionCode.ToString(), configFilePath);

				IniFileAccess.WritePrivateProfileString("Module" + count, "NumOfInChannels",
					slaveProperties.NumOfInChannels.ToString(), configFilePath);

				IniFileAccess.WritePrivateProfileString("Module" + count, "NumOfOutChannels",
					slaveProperties.NumOfOutChannels.ToString(), configFilePath);

				IniFileAccess.WritePrivateProfileString("Module" + count, "InLengthBytes",
					slaveProperties.InLengthBytes.ToString(), configFilePath);

				IniFileAccess.WritePrivateProfileString("Module" + count, "OutLengthBytes",
					slaveProperties.OutLengthBytes.ToString(), configFilePath);

				IniFileAccess.WritePrivateProfileString("Module" + count, "InStartByte",
					slaveProperties.InStartByte.ToString(), configFilePath);

				IniFileAccess.WritePrivateProfileString("Module" + count, "OutStartByte",
					slaveProperties.OutStartByte.ToString(), configFilePath);

				count++;
			}

			// Iterate through the slave list and create a list of parameter strings. 
			count = 0;
			int paramIndex = 0;
			int paramCount;
			string paramLengthString;
			string paramString;

			// Set to 0 first, then overwritten after the loop with the number of Param keys
			// actually written.
			IniFileAccess.WritePrivateProfileString("Parameters", "NumOfParameters",
				"0", configFilePath);

			int totalParameterBytes = 0;
			foreach (CBusSlaveProperties slaveProperties in masterProperties.Slaves)
			{
				paramCount = 0;
				foreach (string str in slaveProperties.Parameters)
				{
					// Every parameter of one slave gets the same number: the offset plus
					// MaxParamPerModule times the slave's index. Example: offset 100 with 10 per
					// module gives "120" for the third slave.
					paramLengthString = String.Format("{0:d}",
						(masterProperties.ModuleParamOffset + (masterProperties.MaxParamPerModule * count)));

					paramString = "0x" + str;
					
					// Param keys are numbered across all slaves without restarting, so Param0 to
					// Param(n-1) each hold "number,0x<hex>".
					IniFileAccess.WritePrivateProfileString("Parameters", "Param" + paramIndex,
							paramLengthString + "," + paramString, configFilePath);

					paramIndex++;
					// Each two hex digits after "0x" count as one byte: "0A1B" becomes "0x0A1B",
					// length 6, giving 2.
					paramCount += (paramString.Length - 2)/2;
				}
				count++;
				totalParameterBytes += paramCount;
			}

			IniFileAccess.WritePrivateProfileString("Parameters", "NumOfParameters",
					paramIndex.ToString(), configFilePath);

			// Only true is returned, and pvaErrorDescriptor is left untouched; I/O errors escape
			// as exceptions.
			return true;
		}
	}
}
