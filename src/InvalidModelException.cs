/*
 * Exception whose message is the type name of the given object.
 */
using System;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    public class InvalidModelException : Exception
    {
        public InvalidModelException(object o) : base(o.GetType().Name)
        {
        }
    }
}
