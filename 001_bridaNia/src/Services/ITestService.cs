namespace bridaNia.Services
{
    /// <summary>
    /// Service contract exposing a single string-returning call.
    /// </summary>
    public interface ITestService
    {
        string GetTestString();
    }
}
