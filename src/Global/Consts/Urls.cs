/*
 * Holds one service base address as a mutable public static string.
 */
namespace AUpload.Global.Consts
{
    public static class Urls
    {
        public static string FenrevexDockerDev = "https://service.braravel.dev:9096";
    }
}
