// Stand-in for IIS's worker process w3wp.exe: the configurator only reads its file version
// (10.0) to choose the IIS 7+ strategy, so it does no work when run.
namespace W3wpStandIn
{
    public static class Program
    {
        public static int Main()
        {
            return 0;
        }
    }
}
