using Cyrotor.Collections;
using UnityEngine;
using System.Diagnostics;

public class StartGenerator : MonoBehaviour
{

    private const string GeneratorPath = "Assets/#Work in Progress/#Start Generator Process/ThrowError.exe";

	// Use this for initialization
	void Start ()
	{
        var startInfo = new ProcessStartInfo
	    {
            FileName = GeneratorPath,
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardError = true,
	    };
        var process = Process.Start(startInfo);
	    // Start blocks until the generator exits. Its error output is read while it runs.
	    var errorOutput = process.StandardError.ReadToEnd();
	    process.WaitForExit();

        // Each non-empty line is logged separately. The empty piece after a trailing newline is
        // skipped.
        var errorLines = errorOutput.Split('\n');
	    foreach (var errorLine in errorLines)
	    {
	        if (!string.IsNullOrEmpty(errorLine))
	        {
                Cyrotor.Diagnostics.LogError("WorldGenerator Error : {0}", errorLine);
	        }
	    }
	}
}
