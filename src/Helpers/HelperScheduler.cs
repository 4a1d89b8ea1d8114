namespace PELRETEC.Helpers
{
    public class HelperScheduler
    {
    }
}
