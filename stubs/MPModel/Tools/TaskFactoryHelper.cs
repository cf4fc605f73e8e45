// Stand-in for MPModel.Tools.TaskFactoryHelper of the host's MPModel library.
using System;
using System.Threading.Tasks;

namespace MPModel.Tools
{
    public static class TaskFactoryHelper
    {
        /// <summary>Runs the action on the thread pool.</summary>
        public static Task StartNew(Action action)
        {
            return Task.Factory.StartNew(action);
        }
    }
}
