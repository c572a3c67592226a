/*
 * Library code-module type exposed in this namespace, adding nothing to its base.
 */
using Agilent.B1500.Library.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Configuration
{
    public class CodeModule : Agilent.B1500.Library.ServiceInterface.CodeModule
    {
        public CodeModule()
            : base()
        {
        }
    }
}
