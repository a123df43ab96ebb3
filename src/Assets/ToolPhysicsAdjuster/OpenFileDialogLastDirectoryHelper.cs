using System.IO;

namespace Assets.ToolPhysicsAdjuster
{
    // The folder of the last file chosen, so that each file dialog opens where the last one ended.
    public static class OpenFileDialogLastDirectoryHelper
    {
        static string lastDirectory;

        public static string GetLastDirectory()
        {
            return lastDirectory ?? Directory.GetCurrentDirectory();
        }

        public static void UpdateLastDirectory(string filePath)
        {
            lastDirectory = Path.GetDirectoryName(filePath);
        }
    }
}
