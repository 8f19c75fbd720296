// Stand-in for System.Deployment (ClickOnce), which Mono does not have: FormMain's static
// constructor asks only whether the program was network-deployed. A copy run here never is.
namespace System.Deployment.Application
{
    public static class ApplicationDeployment
    {
        public static bool IsNetworkDeployed
        {
            get { return false; }
        }
    }
}
