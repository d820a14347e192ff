namespace AbCommons.Tests
{
    /// <summary>
    /// Base class of the unit test helpers of the libraries
    /// </summary>
    public class UnitTestHelperBase
    {
    }
}
