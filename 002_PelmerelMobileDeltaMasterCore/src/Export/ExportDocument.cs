/*
 * Holds an exported document's file name together with the stream of its content.
 */
using System.IO;

namespace Pelmerel.Mobile.DeltaMaster.Core.Export
{
	public class ExportDocument
	{
		public string FileName { get; set; }
		public Stream Stream { get; set; }
	}
}
