/*
 * Holds one static, mutable mode string, "WORK" initially, shared process-wide.
 */
namespace AUpload.Global.Models
{
    public struct ConnectionMode
    {
        public static string mode = "WORK";
    }
}
