using System.Diagnostics;

public static class Helper {
    /// <summary>
    /// Runs the command line with /bin/bash and waits for it to end.
    /// </summary>
    public static void ExecuteCommand(string command) {
        var startInfo = new ProcessStartInfo("/bin/bash") { UseShellExecute = false };
        startInfo.ArgumentList.Add("-c");
        startInfo.ArgumentList.Add(command);
        using (Process process = Process.Start(startInfo)) {
            process.WaitForExit();
        }
    }
}
