/*
 * Empty class: only a default constructor, with no fields or behavior.
 */
namespace JYCommon
{
    public class CTCPServer
    {
        public CTCPServer()
        {
        }
    }
}
