using System;

namespace Tellerix.Common.Configuration
{
    /// <summary>
    /// Base of the errors met while reading, writing or checking a configuration setting.
    /// </summary>
    [Serializable]
    public class ConfigurationException : Exception
    {
        public ConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A setting (name) of a configuration section is missing or has a value that cannot be used.
    /// </summary>
    [Serializable]
    public class ConfigurationInvalidException : ConfigurationException
    {
        public ConfigurationInvalidException(string message)
            : base(message, null)
        {
        }

        public ConfigurationInvalidException(string message, string name, string section)
            : base(message, null)
        {
        }

        public ConfigurationInvalidException(string message, Exception innerException, string name, string section)
            : base(message, innerException)
        {
        }
    }

    [Serializable]
    public class ConfigurationReadException : ConfigurationException
    {
        public ConfigurationReadException(string message, Exception innerException, string name)
            : base(message, innerException)
        {
        }
    }

    [Serializable]
    public class ConfigurationWriteException : ConfigurationException
    {
        public ConfigurationWriteException(string message)
            : base(message, null)
        {
        }

        public ConfigurationWriteException(string message, Exception innerException, string name)
            : base(message, innerException)
        {
        }
    }
}
