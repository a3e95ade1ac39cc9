using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Mivinex.WinForm
{
    /// <summary>
    /// 按打开参数缓存并复用 tab 的 tab control
    /// </summary>
    public class STabContainer : STabControl
    {
        public STabContainer()
        {
        }
        /// <summary>
        /// 移除了tab 后自动移除tab 缓存
        /// </summary>
        /// <param name="tp"></param>
        protected override void OnTabRemoved(STabItem tp)
        {
            base.OnTabRemoved(tp);
            // Runs after the base removal so the caches forget the tab once it is gone; a tab left
            // in the caches would keep matching in GetTab.
            this.RemoveTabInfo(tp);

        }

        /// <summary>
        /// 创建新的tab
        /// </summary>
        /// <typeparam name="T">用户控件 tab类型</typeparam>
        /// <param name="args">用户控件构造参数</param>
        public STabItem AddTab<T>(params object[] args) where T : RichUserControl
        {
            int iold = this.SelectedIndex;

            T box = Activator.CreateInstance(typeof(T), args) as T;

            // The control is built before the lookup, so a reused tab gets a fresh instance as its
            // content rather than keeping the old one.
            STabItem tp = this.GetTab<T>(args);

            if (tp != null)
            {
                tp.ContentControl = box;

                tp.Select();

            }
            else
            {
                tp = new STabItem(box.Title, box);
                this.Items.Add(tp, true);

            }
            // Runs on both paths so a reused tab's cached arguments are overwritten with this
            // call's.
            this.AddTabInfo(tp, typeof(T), args);
            return tp;


        }

        /// <summary>
        /// 缓存已经打开的 tab 的 参数信息
        /// </summary>
        private Dictionary<STabItem, object[]> _dicTabInfos = new Dictionary<STabItem, object[]>();

        /// <summary>
        /// Both maps belong to this STabContainer, so GetTab only returns tabs held by this
        /// container.
        /// </summary>
        private Dictionary<STabItem, Type> _dicTabInfos_type = new Dictionary<STabItem, Type>();

        private void AddTabInfo(STabItem tp, Type type, object[] args)
        {
            _dicTabInfos[tp] = args;
            _dicTabInfos_type[tp] = type;
        }

        /// <summary>
        /// 移除tab 信息
        /// </summary>
        /// <param name="tp"></param>
        private void RemoveTabInfo(STabItem tp)
        {
            _dicTabInfos.Remove(tp);
            _dicTabInfos_type.Remove(tp);
        }

        /// <summary>
        /// 根据tab参数返回tab，没有则返回null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="args">tab 的打开参数</param>
        /// <returns></returns>
        public STabItem GetTab<T>(object[] args)
        {
            foreach (var kv in _dicTabInfos_type)
            {
                var info = _dicTabInfos[kv.Key];
                // Matching needs the same page type, the same argument count and each argument
                // equal by object.Equals; a null args array here throws.
                if (kv.Value.Equals(typeof(T)) && info != null && args.Length == info.Length)
                {
                    bool isSame = true;
                    for (int i = 0; i < args.Length; i++)
                    {
                        if (!object.Equals(args[i], info[i]))
                        {
                            isSame = false;
                            break;
                        }
                    }
                    if (isSame)
                    {
                        return kv.Key;
                    }
                }

            }

            return null;
        }
    }
}
