/*
 * Hosts hlsvc as a Windows service via ServiceBase.Run, passing any escaping exception's message
 * to EventWriter.Error.
 */
using System;
using System.ServiceProcess;
using com.selmelin;


namespace com.selmelin
{
   static class Program
    {


        static void Main()
        {
            try
            {
                ServiceBase.Run(new hlsvc());
            }
            catch (Exception e)
            {
                EventWriter.Error(e.Message);
            }
        }

    }
}
