/*
 * Holds one configured step: tool, argument format, result file to check, pass text and wait in
 * seconds.
 */
namespace FirmwareUpdateTool
{
    public class FirmwareModel
    {
        public string tool { get; set; }

        public string parameters { get; set; }

        public string check_file { get; set; }

        public string pass_value { get; set; }

        public int time_span_seconds { get; set; }
    }
}
