// Stand-in: the phone. Installs the headless platform; starting the app through the Android head
// comes with the phone's own issue.
namespace Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            HeadlessPlatform.Install();
            System.Console.WriteLine("The device starts the app once the Android head is in the build.");
            return 1;
        }
    }
}
