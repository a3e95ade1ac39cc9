/*
 * Abstract key-value store for configuration strings whose indexer forwards reads to
 * ReadConfiguration and writes to SaveConfiguration, so subclasses supply only those two methods.
 */
namespace Mivinex.Configuring
{
    public abstract class Configuration
    {
        public abstract void SaveConfiguration(string configurationName, string configurationValue);
        public abstract string ReadConfiguration(string configurationName);

        /// <summary>
        /// 获取或设置配置值
        /// </summary>
        public string this[string configurationName]
        {
            get
            {
                return ReadConfiguration(configurationName);
            }
            set
            {
                SaveConfiguration(configurationName, value);
            }
        }
    }
}
