/*
 * Runs the XMLFileValidator program in-process against a temporary schema and two XML files,
 * capturing its console output and checking the report for each file.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace XMLFileValidator.Tests
{
	[TestClass]
	public class XMLValidatorTest
	{
		// The program validates every file matching an absolute pattern against the schema.
		[TestMethod]
		public void ValidatesEachFileOfAnAbsolutePattern()
		{
			// A random folder name keeps runs apart, and the finally block deletes the folder even
			// if the program throws.
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "s.xsd"), "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='a' type='xs:int'/></xs:schema>");
			File.WriteAllText(Path.Combine(dir, "good.xml"), "<a>1</a>");
			// x is not an xs:int, so this file fails the schema.
			File.WriteAllText(Path.Combine(dir, "bad.xml"), "<a>x</a>");
			StringWriter output = new StringWriter();
			TextWriter saved = Console.Out;
			Console.SetOut(output);
			try
			{
				// Main takes the argument array as its single parameter, so that array is wrapped
				// in an object array, and null is the target because Main is static.
				System.Reflection.Assembly.Load("XMLFileValidator").EntryPoint.Invoke(null,
					new object[] { new string[] { Path.Combine(dir, "s.xsd"), Path.Combine(dir, "*.xml") } });
			}
			finally
			{
				Console.SetOut(saved);
				Directory.Delete(dir, true);
			}
			StringAssert.Contains(output.ToString(), "good.xml is valid");
			StringAssert.Contains(output.ToString(), "bad.xml is not valid");
		}
	}
}
