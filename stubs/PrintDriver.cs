// Stand-in for the Seagull printer driver, the program's client: writes the print-job JSON read from standard input
// into the pipe 7AB98EA0-9289-454C-B6A3-C71992829F84, then closes it.
// Run: dotnet run stubs/PrintDriver.cs < job.json
using System.IO.Pipes;

using var pipe = new NamedPipeClientStream(".", "7AB98EA0-9289-454C-B6A3-C71992829F84", PipeDirection.Out);
pipe.Connect(5000);
using var writer = new StreamWriter(pipe);
writer.Write(Console.In.ReadToEnd());
