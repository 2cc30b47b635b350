using System;
using System.IO;

// Runs a scene and reads its commands from standard input until the input ends or the application quits
public static class Example
{
    public static int Main(string[] args)
    {
        if (args.Length == 1 && args[0] == "analysis")
        {
            new AnalysisScene().Run(Console.In);
            return 0;
        }
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: Example <parameters.json> <CoP recording> <project index: 0 hCTSIB, 1 CTSIB_VR, 2 SOT> [English|French]");
            Console.Error.WriteLine("       Example analysis");
            return 2;
        }
        new AssessmentScene(args[0], args[1], int.Parse(args[2]), args.Length > 3 ? args[3] : "English").Run(Console.In);
        return 0;
    }
}
