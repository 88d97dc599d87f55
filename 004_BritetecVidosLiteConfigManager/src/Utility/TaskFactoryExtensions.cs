/*
 * Six singletons, each exposing a System.Threading.Tasks.TaskFactory. Each private constructor
 * uses reflection to set that factory's default scheduler to a
 * LimitedConcurrencyLevelTaskScheduler built with a fixed argument. The arguments are 200 for
 * TaskFactory, 50 for ConfigViewTaskFactory and ESeriesTaskFactory, the processor count for
 * DBTaskFactory and ConfigXMLTaskFactory, and 1 for DeviceManagerTaskFactory. Callers read
 * Instance, which builds the object on first access, then start work through Factory calls that
 * take no explicit scheduler. All six classes repeat one pattern, so a change to one usually
 * belongs in all of them.
 */
using System;
using System.Threading.Tasks;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Shares its name with the framework type, which is why the framework one is always written
    /// fully qualified in this file.
    /// </summary>
    public class TaskFactory
    {
        public static TaskFactory Instance
        {
            get
            {
                // The object, and with it the reflection write, is created on the first read of
                // Instance.
                if(s_instance == null)
                {
                    s_instance = new TaskFactory();
                }

                return s_instance;
            }
        }

        public System.Threading.Tasks.TaskFactory Factory
        {
            get
            {
                return m_taskFactory;
            }
        }

        /// <summary>
        /// Starts as a TaskFactory owned by this wrapper; the constructor changes that object's
        /// scheduler, leaving Task.Factory untouched.
        /// </summary>
        private System.Threading.Tasks.TaskFactory m_taskFactory = new System.Threading.Tasks.TaskFactory();
        private static TaskFactory s_instance;

        private TaskFactory()
        {
            // Writes the non-public m_defaultScheduler field through InvokeMember, which depends
            // on that private field name in the runtime's TaskFactory; if the field is absent,
            // InvokeMember throws MissingFieldException out of the first Instance read.
            m_taskFactory.GetType().InvokeMember("m_defaultScheduler", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.SetField, null, m_taskFactory, new object[] { new LimitedConcurrencyLevelTaskScheduler(200) });
        }
    }


    /// <summary>
    /// Same pattern with an argument of 50.
    /// </summary>
    public class ConfigViewTaskFactory
    {
        public static ConfigViewTaskFactory Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new ConfigViewTaskFactory();
                }

                return s_instance;
            }
        }

        public System.Threading.Tasks.TaskFactory Factory
        {
            get
            {
                return m_taskFactory;
            }
        }

        private System.Threading.Tasks.TaskFactory m_taskFactory = new System.Threading.Tasks.TaskFactory();
        private static ConfigViewTaskFactory s_instance;

        private ConfigViewTaskFactory()
        {
            m_taskFactory.GetType().InvokeMember("m_defaultScheduler", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.SetField, null, m_taskFactory, new object[] { new LimitedConcurrencyLevelTaskScheduler(50) });
        }
    }

    /// <summary>
    /// Same pattern with an argument of 50.
    /// </summary>
    public class ESeriesTaskFactory
    {
        public static ESeriesTaskFactory Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new ESeriesTaskFactory();
                }

                return s_instance;
            }
        }

        public System.Threading.Tasks.TaskFactory Factory
        {
            get
            {
                return m_taskFactory;
            }
        }

        private System.Threading.Tasks.TaskFactory m_taskFactory = new System.Threading.Tasks.TaskFactory();
        private static ESeriesTaskFactory s_instance;

        private ESeriesTaskFactory()
        {
            m_taskFactory.GetType().InvokeMember("m_defaultScheduler", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.SetField, null, m_taskFactory, new object[] { new LimitedConcurrencyLevelTaskScheduler(50) });
        }
    }

    /// <summary>
    /// Same pattern with Environment.ProcessorCount, read once when the instance is built.
    /// </summary>
    public class DBTaskFactory
    {
        public static DBTaskFactory Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new DBTaskFactory();
                }

                return s_instance;
            }
        }

        public System.Threading.Tasks.TaskFactory Factory
        {
            get
            {
                return m_taskFactory;
            }
        }

        private System.Threading.Tasks.TaskFactory m_taskFactory = new System.Threading.Tasks.TaskFactory();
        private static DBTaskFactory s_instance;

        private DBTaskFactory()
        {
           m_taskFactory.GetType().InvokeMember("m_defaultScheduler", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.SetField, null, m_taskFactory, new object[] { new LimitedConcurrencyLevelTaskScheduler(Environment.ProcessorCount) });
        }
    }

    /// <summary>
    /// Same pattern with Environment.ProcessorCount.
    /// </summary>
    public class ConfigXMLTaskFactory
    {
        public static ConfigXMLTaskFactory Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new ConfigXMLTaskFactory();
                }

                return s_instance;
            }
        }

        public System.Threading.Tasks.TaskFactory Factory
        {
            get
            {
                return m_taskFactory;
            }
        }

        private System.Threading.Tasks.TaskFactory m_taskFactory = new System.Threading.Tasks.TaskFactory();
        private static ConfigXMLTaskFactory s_instance;

        private ConfigXMLTaskFactory()
        {
            m_taskFactory.GetType().InvokeMember("m_defaultScheduler", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.SetField, null, m_taskFactory, new object[] { new LimitedConcurrencyLevelTaskScheduler(Environment.ProcessorCount) });
        }
    }

    /// <summary>
    /// Same pattern with an argument of 1, the smallest in this file.
    /// </summary>
    public class DeviceManagerTaskFactory
    {
        public static DeviceManagerTaskFactory Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new DeviceManagerTaskFactory();
                }

                return s_instance;
            }
        }

        public System.Threading.Tasks.TaskFactory Factory
        {
            get
            {
                return m_taskFactory;
            }
        }

        private System.Threading.Tasks.TaskFactory m_taskFactory = new System.Threading.Tasks.TaskFactory();
        private static DeviceManagerTaskFactory s_instance;

        private DeviceManagerTaskFactory()
        {
            m_taskFactory.GetType().InvokeMember("m_defaultScheduler", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.SetField, null, m_taskFactory, new object[] { new LimitedConcurrencyLevelTaskScheduler(1) });
        }
    }
}
