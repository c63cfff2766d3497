/*
 * Start and stop lifecycle shared by the services here, each taking an untyped parameter.
 */
using System;

namespace DotNetAgent.BasicTypes.Services
{
    public interface IService
    {
        void Start(Object param);
        void Stop(Object param);
    }
}
