/*
 * Placeholder class with only an empty default constructor and no state.
 */
namespace JYCommon
{
    public class CSerialServer
    {
        public CSerialServer()
        {
        }
    }
}
