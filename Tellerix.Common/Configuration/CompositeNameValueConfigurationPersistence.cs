namespace Tellerix.Common.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using log4net;

    using Tellerix.Common.Factories;
    using Tellerix.Common.Properties;
    using Tellerix.Util.Common;

    /// <summary>
    /// Composite for Configuration - Permits loading configuration from many persistences.
    /// </summary>
    public class CompositeNameValueConfigurationPersistence : INameValueConfigurationPersistence
    {
        #region Private Members

        /// <summary>
        /// our read persistence in order they are checked.
        /// </summary>
        private IEnumerable<INameValueConfigurationPersistence> readNameValueConfigurationPersistences;

        /// <summary>
        /// The persistence in which we would be writing the configuration.
        /// </summary>
        private INameValueConfigurationPersistence writeNameValueConfigurationPersistence;

        /// <summary>
        /// The logger that writes to logs.
        /// </summary>
        private ILog logger;

        #endregion

        #region Contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeNameValueConfigurationPersistence" /> class.
        /// </summary>
        /// <param name="readPersistences">Read Persistences.</param>
        /// <param name="writePersistence">The Write Persistences.</param>
        public CompositeNameValueConfigurationPersistence(IEnumerable<INameValueConfigurationPersistence> readPersistences, INameValueConfigurationPersistence writePersistence)
        {
            // The read sequence is stored as given, not copied, so later changes to it are seen by
            // every read, and it is enumerated again on each call.
            if (readPersistences.IsNull())
            {
                throw new ArgumentNullException("readPersistences");
            }

            if (writePersistence.IsNull())
            {
                throw new ArgumentNullException("writePersistence");
            }

            this.readNameValueConfigurationPersistences = readPersistences;
            this.writeNameValueConfigurationPersistence = writePersistence;

            // One logger per instance; logging goes only to debug level.
            this.logger = LoggerFactory.GetLogger(LoggerType.Configuration);
        }

        #endregion
        #region Get Methods

        /// <summary>
        /// gets the name value from configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be read.</param>
        /// <returns>configuration value.</returns>
        /// <exception cref="ConfigurationReadException">If error while reading configuration</exception>
        public bool? GetBoolean(string name)
        {
            ErrorCheck.NotEmpty(name, "name");

            try
            {
                // Stores are asked in sequence order and the first one that has a value wins, so
                // earlier stores override later ones. An empty sequence always gives null.
                foreach (var persistence in this.readNameValueConfigurationPersistences)
                {
                    bool? res = persistence.GetBoolean(name);
                    if (res.HasValue)
                    {
                        this.LogReadOperation(name, persistence.ToString());
                        return res;
                    }
                }

                // Null means no store holds the name; it does not mean an error.
                return null;
            }
            catch (Exception exc)
            {
                // Any store failure, including one thrown while enumerating, stops the search;
                // later stores are not tried.
                throw new ConfigurationReadException(
                    string.Format(CultureInfo.InvariantCulture, Resource.ErrorInReadingConfiguration, name),
                    exc,
                    name);
            }
        }

        /// <summary>
        /// gets the name value from configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be read.</param>
        /// <returns>configuration value.</returns>
        /// <exception cref="ConfigurationReadException">If error while reading configuration</exception>
        public int? GetInt(string name)
        {
            ErrorCheck.NotEmpty(name, "name");

            try
            {
                foreach (var persistence in this.readNameValueConfigurationPersistences)
                {
                    int? res = persistence.GetInt(name);
                    if (res.HasValue)
                    {
                        this.LogReadOperation(name, persistence.ToString());
                        return res;
                    }
                }

                return null;
            }
            catch (Exception exc)
            {
                throw new ConfigurationReadException(
                    string.Format(CultureInfo.InvariantCulture, Resource.ErrorInReadingConfiguration, name),
                    exc,
                    name);
            }
        }

        /// <summary>
        /// gets the name value from configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be read.</param>
        /// <returns>configuration value.</returns>
        /// <exception cref="ConfigurationReadException">If error while reading configuration</exception>
        public DateTime? GetDateTime(string name)
        {
            ErrorCheck.NotEmpty(name, "name");

            try
            {
                foreach (var persistence in this.readNameValueConfigurationPersistences)
                {
                    DateTime? res = persistence.GetDateTime(name);
                    if (res.HasValue)
                    {
                        this.LogReadOperation(name, persistence.ToString());
                        return res;
                    }
                }

                return null;
            }
            catch (Exception exc)
            {
                throw new ConfigurationReadException(
                    string.Format(CultureInfo.InvariantCulture, Resource.ErrorInReadingConfiguration, name),
                    exc,
                    name);
            }
        }

        /// <summary>
        /// gets the name value from configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be read.</param>
        /// <returns>configuration value.</returns>
        /// <exception cref="ConfigurationReadException">If error while reading configuration</exception>
        public string GetString(string name)
        {
            ErrorCheck.NotEmpty(name, "name");

            try
            {
                foreach (var persistence in this.readNameValueConfigurationPersistences)
                {
                    string res = persistence.GetString(name);
                    // An empty string counts as found and stops the search, just as any non-null
                    // value does.
                    if (res != null)
                    {
                        this.LogReadOperation(name, persistence.ToString());
                        return res;
                    }
                }

                return null;
            }
            catch (Exception exc)
            {
                throw new ConfigurationReadException(
                    string.Format(CultureInfo.InvariantCulture, Resource.ErrorInReadingConfiguration, name),
                    exc,
                    name);
            }
        }

        /// <summary>
        /// gets the name value from configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be read.</param>
        /// <returns>configuration value.</returns>
        /// <exception cref="ConfigurationReadException">If error while reading configuration</exception>
        public byte[] GetBytes(string name)
        {
            ErrorCheck.NotEmpty(name, "name");

            try
            {
                foreach (var persistence in this.readNameValueConfigurationPersistences)
                {
                    byte[] res = persistence.GetBytes(name);
                    // A zero-length array counts as found; only null moves on to the next store.
                    if (res != null)
                    {
                        this.LogReadOperation(name, persistence.ToString());
                        return res;
                    }
                }

                return null;
            }
            catch (Exception exc)
            {
                throw new ConfigurationReadException(
                    string.Format(CultureInfo.InvariantCulture, Resource.ErrorInReadingConfiguration, name),
                    exc,
                    name);
            }
        }

        #endregion

        #region Save Methods

        /// <summary>
        /// saves the name value to configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be saved.</param>
        /// <param name="value">configuration value.</param>
        /// <exception cref="ConfigurationWriteException">If error while writing configuration</exception>
        public void SaveBoolean(string name, bool value)
        {
            ErrorCheck.NotEmpty(name, "name");

            // The write is logged before it is tried, so the log may show writes that later
            // failed.
            this.LogWriteOperation(name, value.ToString(), writeNameValueConfigurationPersistence.ToString());

            try
            {
                // Writes go to the single write store only, so a read store earlier in the order
                // can still hide the saved value.
                this.writeNameValueConfigurationPersistence.SaveBoolean(name, value);
            }
            catch (Exception e)
            {
                throw new ConfigurationWriteException(
                    string.Format(CultureInfo.InvariantCulture, Resource.ErrorInWritingConfiguration, name),
                    e,
                    name);
            }
        }

        /// <summary>
        /// saves the name value to configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be saved.</param>
        /// <param name="value">configuration value.</param>
        /// <exception cref="ConfigurationWriteException">If error while writing configuration</exception>
        public void SaveInt(string name, int value)
        {
            ErrorCheck.NotEmpty(name, "name");

            this.LogWriteOperation(name, value.ToString(CultureInfo.InvariantCulture), writeNameValueConfigurationPersistence.ToString());

            try
            {
                this.writeNameValueConfigurationPersistence.SaveInt(name, value);
            }
            catch (Exception e)
            {
                throw new ConfigurationWriteException(
                    string.Format(CultureInfo.InvariantCulture, Resource.ErrorInWritingConfiguration, name),
                    e,
                    name);
            }
        }

        /// <summary>
        /// saves the name value to configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be saved.</param>
        /// <param name="value">configuration value.</param>
        /// <exception cref="ConfigurationWriteException">If error while writing configuration</exception>
        public void SaveDateTime(string name, DateTime value)
        {
            ErrorCheck.NotEmpty(name, "name");

            // Formatted with the current culture, so the logged text varies by machine; the stored
            // value is unaffected.
            this.LogWriteOperation(name, value.ToString(), writeNameValueConfigurationPersistence.ToString());

            try
            {
                this.writeNameValueConfigurationPersistence.SaveDateTime(name, value);
            }
            catch (Exception e)
            {
                throw new ConfigurationWriteException(
                    string.Format(CultureInfo.InvariantCulture, Resource.ErrorInWritingConfiguration, name),
                    e,
                    name);
            }
        }

        /// <summary>
        /// saves the name value to configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be saved.</param>
        /// <param name="value">configuration value.</param>
        /// <exception cref="ConfigurationWriteException">If error while writing configuration</exception>
        public void SaveString(string name, string value)
        {
            ErrorCheck.NotEmpty(name, "name");
            // Null is refused here; SaveNullValue is the only way to write a null string.
            ErrorCheck.NotNull(value, "value");

            this.LogWriteOperation(name, value.ToString(), writeNameValueConfigurationPersistence.ToString());
	
            try
            {
                this.writeNameValueConfigurationPersistence.SaveString(name, value);
            }
            catch (Exception e)
            {
                throw new ConfigurationWriteException(
                    string.Format(CultureInfo.InvariantCulture, Resource.ErrorInWritingConfiguration, name),
                    e,
                    name);
            }
        }

        /// <summary>
        /// Saves Null Value
        /// </summary>
        /// <param name="name">name of the configuration name</param>
        public void SaveNullValue(string name)
        {
            // Unlike the other save methods, the name is not checked and the write is not logged;
            // a store derived from NameValueConfigurationPersistence answers with
            // NotSupportedException, wrapped here.
            try
            {
                this.writeNameValueConfigurationPersistence.SaveString(name, null);
            }
            catch (Exception e)
            {
                throw new ConfigurationWriteException(
                    string.Format(CultureInfo.InvariantCulture, Resource.ErrorInWritingConfiguration, name),
                    e,
                    name);
            }            
        }
        /// <summary>
        /// saves the name value to configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be saved.</param>
        /// <param name="value">configuration value.</param>
        /// <exception cref="ConfigurationWriteException">If error while writing configuration</exception>
        public void SaveBytes(string name, byte[] value)
        {
            ErrorCheck.NotEmpty(name, "name");
            ErrorCheck.NotNull(value, "value");

            // Arrays print only their type name, so the bytes are not logged.
            this.LogWriteOperation(name, value.ToString(), writeNameValueConfigurationPersistence.ToString());

            try
            {
                this.writeNameValueConfigurationPersistence.SaveBytes(name, value);
            }
            catch (Exception e)
            {
                throw new ConfigurationWriteException(
                    string.Format(CultureInfo.InvariantCulture, Resource.ErrorInWritingConfiguration, name),
                    e,
                    name);
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// logging read operation
        /// </summary>
        /// <param name="readIdentifier">identifier for read</param>
        /// <param name="persistenceType">type of the persistence</param>
        private void LogReadOperation(string readIdentifier, string persistenceType)
        {
            if (this.logger.IsDebugEnabled)
            {
                // The store is identified by its ToString, which is the type name unless the store
                // overrides it.
                this.logger.DebugFormat("Reading {0} from {1}", readIdentifier, persistenceType);
            }
        }

        /// <summary>
        /// logging write operation
        /// </summary>
        /// <param name="writeIdentifier">identifier for write</param>
        /// <param name="val">value being written</param>
        /// <param name="persistenceType">persistence type</param>
        private void LogWriteOperation(string writeIdentifier, string val, string persistenceType)
        {
            if (this.logger.IsDebugEnabled)
            {
                this.logger.DebugFormat("Writing {0} with value {1} in {2}", writeIdentifier, val, persistenceType);
            }
        }

        #endregion
    }
}
