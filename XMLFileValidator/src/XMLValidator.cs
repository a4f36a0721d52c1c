using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace DRAVEVIO.Robotics.Tools.XMLFileValidator
{
	/// <summary>
	/// Holds state in static fields, so files are validated one at a time and each validation
	/// resets the shared validity flag first.
	/// </summary>
	class XMLValidator
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Needs the schema file plus at least one XML file name or pattern.
			if(args.Length < 2)
			{
				Console.WriteLine("Wrong number of arguments, usage: XMLFileValidator schema_file xml_file...");
				return;
			}

			// One slot per argument after the schema; for example, three arguments give two file
			// names.
			string[] xmlFilesNames = new string[args.Length - 1]; // Take away the first value, which is the schema file.
			for(int i = 0; i < args.Length; i++)
			{
				// The first arg should be the schema file.
				if(i == 0)
				{
					xmlSchemaFile = args[0];
				}
				else
				{
					xmlFilesNames[i - 1] = args[i];
				}
			}

			// Check the schema file and support files.
			if(CheckSchemaFile())
			{
				string[] allXmlFiles;
				foreach(string xmlFile in xmlFilesNames)
				{
					// Assume that we have a fully qualified xml name which may contain wild cards.
					if(GetAllXmlFiles(xmlFile, out allXmlFiles))
					{
						// Validate each file here.
						foreach(string validateXmlFileName in allXmlFiles)
						{
							ValidateFile(validateXmlFileName);
						}
					}
					
				}
			}
		}
		
		/// <summary>
		/// Validate the XML file
		/// </summary>
		/// <param name="xmlFileName">XMLfile-name</param>
		private static void ValidateFile(string xmlFileName)
		{
			// Instansieras null, sätts senare i funktionen
			XmlTextReader xmlDoc = null;
			XmlTextReader xmlSchema = null;
			
			XmlValidatingReader xmlValidatingReader;

			// Create the text reader used to validate the document.
			try
			{
				xmlDoc = new XmlTextReader(xmlFileName);
			}
			catch(XmlException XmlExcepRead)
			{
				Console.WriteLine("XML in file " + xmlFileName + " is not well formed. Error: " + XmlExcepRead.Message);
				Console.WriteLine("Error occurred at line " + XmlExcepRead.LineNumber + " at position " + XmlExcepRead.LinePosition);
				// Close the XmlDoc file
				if(xmlDoc != null)
				{
					xmlDoc.Close();
				}
				return;
			}

			// Skapa läsare för schemafilen
			try
			{
				// The schema is opened again for every XML file validated.
				xmlSchema = new XmlTextReader(xmlSchemaFile);
			}
			catch(Exception Excep)
			{
				Console.WriteLine("Error parsing schema file " + xmlSchemaFile + ". Error: " + Excep.Message);
				// Close the schema file
				if(xmlSchema != null)
				{
					xmlSchema.Close();
				}
			}
			
			// Create validating XML reader using original reader.
			xmlValidatingReader = new XmlValidatingReader(xmlDoc);
			xmlValidatingReader.ValidationType = ValidationType.Schema;
			
			// Adding the schema compiles it, so a malformed schema shows up as the
			// XmlSchemaException below.
			try
			{
				// Lägg till schemat i läsaren
 				xmlValidatingReader.Schemas.Add(null, xmlSchema);
				// Ange vad som ska göras vid ett validerings-fel
				xmlValidatingReader.ValidationEventHandler += new ValidationEventHandler(XmlFilesValidationEventHandler);

				// Valideringsvariabeln sätts till true, den ändras bara i ValidationEventHandler när ett valideringsfel hittas.	
				xmlDocIsValid = true;
				// Validation happens while reading, so the whole document must be read. Each error
				// calls the handler, which clears the flag.
				while(xmlValidatingReader.Read()){}
					
				// Still true only if the handler never ran while this file was read.
				if(xmlDocIsValid == true)
				{
					Console.WriteLine(xmlFileName + " is valid");
				}
				else
				{
					Console.WriteLine(xmlFileName + " is not valid");
				}
			}
			catch(XmlSchemaException exception)
			{
				Console.WriteLine("Validation schema is not well formed, error: " + exception.Message);
			}
			catch(XmlException XmlExcep)
			{
				// Well-formedness errors found while reading the document arrive here.
				Console.WriteLine("Error in XML file " + XmlExcep.Message);
			}
			finally
			{
				// Close the XmlDoc file
				xmlDoc.Close();
				xmlValidatingReader.Close();
			}
		}

		/// <summary>
		/// Added to the xmlValidatingReader before each validation. This handler is called each time a validation error occurs and sets the xmlDocIsValid to False. 
		/// xmlDocIsValid is checked later in the validation function.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">Arguments with string description of the error.</param>
		public static void XmlFilesValidationEventHandler(object sender, ValidationEventArgs args)
		{
			// A validation event occurred when reading the document. Set the xmlDocIsValid variable to false.
			xmlDocIsValid = false;
			// Write the error-message;
			Console.WriteLine("Validation error: " + args.Message);
		}
		
		/// <summary>
		/// Get the name of the directory and all the xml files in it and 
		/// returns this is an array of files.
		/// </summary>
		/// <param name="xmlFileName">File name with wild cards and all that.</param>
		/// <param name="allXmlFiles">An array with all the file names.</param>
		/// <returns>True if the name specified was valid, false otherwise.</returns>
		private static bool GetAllXmlFiles(string xmlFileName, out string[] allXmlFiles)
		{
			bool returnValue = true;
			string pathName = string.Empty;
			string fileName = string.Empty;
			
			// Do we have a full path to the file or just the name?
			int pos = xmlFileName.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar });
			// Only a backslash counts as a separator. For example, "C:\data\*.xml" gives path
			// "C:\data" and pattern "*.xml".
			if(pos != -1)
			{
				pathName = xmlFileName.Substring(0, pos);
				// A name ending in a backslash leaves the file name empty, so the argument is
				// rejected.
				if(xmlFileName.Length > pos + 1)
				{
					fileName = xmlFileName.Substring(pos + 1);
				}
			}
			else
			{
				// No path in name, use the current directory.
				pathName = Directory.GetCurrentDirectory();
				fileName = xmlFileName;
			}

			if((pathName != string.Empty) && (fileName != string.Empty) && Directory.Exists(pathName))
			{
				// A pattern matching nothing gives an empty array, so nothing is printed for it.
				allXmlFiles = Directory.GetFiles(pathName, fileName);
			}
			else
			{
				// The caller skips this argument without printing anything.
				allXmlFiles = null;
				returnValue = false;
			}

			return returnValue;
		}

		/// <summary>
		/// Checks the schema file name and that the file exists.
		/// </summary>
		/// <returns>true if no error was encountered.</returns>
		private static bool CheckSchemaFile()
		{
			bool returnValue = true;

			// Check the input parameters.
			if(xmlSchemaFile != string.Empty)
			{
				// Check the file exists using exception handling.
				try
				{

					if(File.Exists(xmlSchemaFile) == false)
					{
						Console.WriteLine("The schema file " + xmlSchemaFile + " does not exist!");
						returnValue = false;
					}
				}
				catch(Exception error)
				{
					Console.WriteLine("An error occurred when opening the schema file: " + error.Message.ToString());
				}
			}
			else
			{
				Console.Write("Error: No schema file is specified");
				returnValue = false;
			}

			return returnValue;
		}

		#region Private variables.
		// Used to mark that an xml file is valid or not.
		private static bool xmlDocIsValid = true;

		// The specified schema file name is stored here.
		private static string xmlSchemaFile = string.Empty;
		#endregion
	}
}
