// Stand-in for the controller's driver SDK: the controller's console, here the process's standard output.
namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        public static void PrintLine(string message)
        {
            System.Console.WriteLine(message);
        }
    }
}
