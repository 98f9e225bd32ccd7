using System.Collections.Generic;
using System.IO;

namespace TordaVex.Helpers {
	/// <summary>
	/// Represents a collection of macros that are used to replace user controls values when forms 
	/// are being printed out
	/// </summary>
	public static class Macros {

		/// <summary>
		/// The file is read again on every access. Its lines are appended after the defaults, with
		/// no removal of duplicates or blank lines.
		/// </summary>
		public static IEnumerable<string> AllGenericMacros {
			get {
				if (!File.Exists(macrosFilePath))
					return defaultMacros;

				// Read all lines and merge with default macros
				var lines = File.ReadAllLines(macrosFilePath);
				var allMacros = new List<string>(defaultMacros);
				allMacros.AddRange(lines);

				return allMacros;
			}
		}

		/// <summary>
		/// A relative path, resolved against the process working directory.
		/// </summary>
		private static readonly string macrosFilePath = "macros.txt";

		private static readonly string[] defaultMacros = {
			"{{Patient DOB}}",
			"{{Patient ID}}",
			"{{Patient Gender}}",
			"{{Patient Name}}",
			"{{Patient Age}}",
			"{{Accession}}",
			"{{Exam Description}}",
			"{{Exam Date}}",
			"{{Exam Time}}",
			"{{Physician}}",
			"{{Exam Reason}}",
			"{{Tech}}",
			"{{NowYear}}",
			"{{NowMonth}}",
			"{{NowDay}}",
			"{{NowHour}}",
			"{{NowMinute}}",
			"{{NowSecond}}",
			"{{NowMillisecond}}",
			"{{Modality}}"
		};
		
	}
}
