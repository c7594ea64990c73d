/*
 * Base for commands with no reply payload: expects zero bytes and accepts any response unread.
 */
namespace SelraNia.USB.Cmds
{
    public class BaseExpectsEmptyResponse : BaseUSBCmd
    {
        public BaseExpectsEmptyResponse()
        {
            _expectedResponseLength = 0;
        }

        protected override bool LoadResponse()
        {
            return true;
        }
    }
}
