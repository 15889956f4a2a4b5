/*
 * Declares a logging contract: initialize with a type, then write general or debug messages.
 */
using System;
using System.Diagnostics;

using log4net;
using log4net.Config;
using log4net.Appender;
using log4net.Layout;

namespace PrineNo.Logging
{
    public interface ILog
    {
		void Initialize (Type t);
		void Write(Object message);
        void Debug(Object message);
    }
}
