/*
 * Two helpers on Sides: a Japanese label for display, and the opposite side, which CheckFolder and
 * CheckFile use to mark the counterpart NotExist.
 */
namespace TalreTix.FileMonitoring
{
	public static class FileMonitoringInformationExtension
	{
		public static string DisplayName(this FileMonitoringInformation.Sides side) => side == FileMonitoringInformation.Sides.Local ? "ローカル" : "クラウド";

		public static FileMonitoringInformation.Sides ReverseSide(this FileMonitoringInformation.Sides side) => side == FileMonitoringInformation.Sides.Local ? FileMonitoringInformation.Sides.Cloud : FileMonitoringInformation.Sides.Local;

	}
}
