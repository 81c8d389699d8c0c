/*
 * A message that holds only a settable command string.
 */
namespace Velsalio
{
    public class SQGMessage
    {
        public string Command { get; set; }
    }
}
