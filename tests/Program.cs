// The test runner without its exit watchdog: the watchdog's timer, started as the process ends,
// makes Mono 6.8 abort now and then after all tests have run.
public static class Program
{
    public static int Main(string[] args)
    {
        return new Xunit.Runner.InProc.SystemConsole.ConsoleRunner(args).EntryPoint().GetAwaiter().GetResult();
    }
}
