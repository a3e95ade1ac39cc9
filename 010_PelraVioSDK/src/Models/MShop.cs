using System;

namespace PelraVio.SDK.Models
{
    /// <summary>
    /// Shop account record; the counts are strings while the money fields are numbers, so code
    /// doing arithmetic on the counts must parse them first.
    /// </summary>
    public class MShop
    {
        /// <summary>
        /// ID
        /// </summary>
        public string _id { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 电子邮箱
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// 门店网址
        /// </summary>
        public string web_site { get; set; }
        /// <summary>
        /// 门店地址
        /// </summary>
        public MCustomerAddress address { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string contact { get; set; }
        /// <summary>
        /// 服务区域
        /// </summary>
        public string area { get; set; }
        /// <summary>
        /// 座机电话
        /// </summary>
        public string phone { get; set; }
        /// <summary>
        /// 移动电话
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 门店LOGO
        /// </summary>
        public string logo { get; set; }
        /// <summary>
        /// 客户端LOGO路径
        /// </summary>
        public string logoFile { get; set; }
        /// <summary>
        /// 门店描述
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// 客户数量
        /// </summary>
        public string CustomerCount { get; set; }
        /// <summary>
        /// 作品数量
        /// </summary>
        public string AppCount { get; set; }
        /// <summary>
        /// 照片数量
        /// </summary>
        public string PhotoCount { get; set; }
        /// <summary>
        /// 门店类型 1股东公司 2直营店 3加盟商 4代理商 5渠道商
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 背景音乐
        /// </summary>
        public MShopMusic music { get; set; }
        /// <summary>
        /// 套餐
        /// </summary>
        public string package { get; set; }
        /// <summary>
        /// QQ
        /// </summary>
        public string qq { get; set; }
        /// <summary>
        /// 开通金额
        /// </summary>
        public long actived { get; set; }
        /// <summary>
        /// 账户收入
        /// </summary>
        public int? income { get; set; }
        /// <summary>
        /// 账户支出
        /// </summary>
        public int expenditure { get; set; }
        /// <summary>
        /// 账户余额
        /// </summary>
        public int balance { get; set; }
        /// <summary>
        /// 软件使用期限
        /// </summary>
        public DateTime? expire { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 账户管理处展示 是否显示在左侧账户树
        /// </summary>
        public bool? account_show { get; set; }
        /// <summary>
        /// 登录密码
        /// </summary>
        public string password { get; set; }
        /// <summary>
        /// 渠道
        /// </summary>
        public MAgent channel { get; set; }
        /// <summary>
        /// 自动登录
        /// </summary>
        public bool autoLogin { get; set; }
        /// <summary>
        /// 记住密码
        /// </summary>
        public bool remember { get; set; }
        /// <summary>
        /// 过保级别
        /// </summary>
        public string level { get; set; }
        /// <summary>
        /// 用户活跃状态
        /// </summary>
        public long? login_time { get; set; }
    }
}
