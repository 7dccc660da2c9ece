/*
 * Names backup format versions; Unknown, listed first, is the default value.
 */
namespace EverDocImporterExporter
{
	public enum BackupVersion
	{
		Unknown,
		V1,
		V2,
	}
}
