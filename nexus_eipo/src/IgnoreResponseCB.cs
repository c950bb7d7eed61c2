/*
 * Request callback whose Notify does nothing, so any response to its request is dropped.
 */
using OmneWrapDotNet;

namespace nexus_eipo
{
    public class IgnoreResponseCB : IWrpRqCB
    {
        public void Notify(
            WrpRequest oRq,
            WrpMsg oMsg,
            object oContext
            )
        {
            //Ignore every response!
        }
    }
}
