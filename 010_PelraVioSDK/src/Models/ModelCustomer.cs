using System.Collections.Generic;
using PelraVio.SDK.Arguments;

namespace PelraVio.SDK.Models
{
    /// <summary>
    /// Customer record; only file_path, albumCount and albumGood raise change notifications, so
    /// bindings to other properties are not refreshed when those properties are set.
    /// </summary>
    public class MCustomer : KKNotifyPropertyChanged
    {
        public MCustomer()
        {
            // Styles starts as an empty list, so callers can add to it without a null check unless
            // it is later set to null.
            this.Styles = new List<MStyle>();
        }
        //唯一ID
        public string _id { get; set; }
        //顾客编号，员工看到的是客户端编号
        public string customer_no { get; set; }
        //头像名称
        public string avatar { get; set; }
        //头像存储路径
        public string _file_path;
        public string file_path {
            get {
                return this._file_path;
            }
            set {
                this._file_path = value;
                OnPropertyChanged("file_path");
            }
        }
        //顾客类型 wedding、baby、art、custom
        public string type { get; set; }
        //顾客类型
        public CUSTOMER_TYPE ctype
        {
            get
            {
                // Any type string outside the four known values, including null, reads back as
                // ART, so an unknown type and "art" cannot be told apart here.
                switch (this.type)
                {
                    case "wedding":
                        return CUSTOMER_TYPE.WEDDING;
                    case "baby":
                        return CUSTOMER_TYPE.BABY;
                    case "art":
                        return CUSTOMER_TYPE.ART;
                    case "custom":
                        return CUSTOMER_TYPE.CustomerShopType;
                    default:
                        return CUSTOMER_TYPE.ART;
                }
            }
            // Setting ctype only rewrites type and raises no change notification for either
            // property; an undefined enum value is stored as "art".
            set
            {
                switch (value)
                {
                    case CUSTOMER_TYPE.WEDDING:
                        this.type = "wedding";
                        break;
                    case CUSTOMER_TYPE.BABY:
                        this.type = "baby";
                        break;
                    case CUSTOMER_TYPE.ART:
                        this.type = "art";
                        break;
                    case CUSTOMER_TYPE.CustomerShopType:
                        this.type = "custom";
                        break;
                    default:
                        this.type = "art";
                        break;
                }
            }
        }
        //客户QQ
        public string qq { get; set; }
        //联系电话
        public string mobile { get; set; }
        //邮箱
        public string email { get; set; }
        //新郎
        public string boy_name { get; set; }
        //新郎QQ
        public string boy_qq { get; set; }
        //新郎电话
        public string boy_mobile { get; set; }
        //新郎邮箱
        public string boy_email { get; set; }
        //新娘
        public string girl_name { get; set; }
        //新娘QQ
        public string girl_qq { get; set; }
        //新娘电话
        public string girl_mobile { get; set; }
        //新娘邮箱
        public string girl_email { get; set; }
        //宝宝家长
        public string parent_name { get; set; }
        //宝宝家长QQ
        public string parent_qq { get; set; }
        //宝宝家长电话
        public string parent_mobile { get; set; }
        //宝宝家长邮箱
        public string parent_email { get; set; }
        //宝宝年龄
        public int baby_age { get; set; }
        //宝宝昵称
        public string baby_name { get; set; }
        //应用名称
        public string app_name { get; set; }
        //应用标题
        public string app_title { get; set; }
        //音乐ID
        public string music_id { get; set; }
        //宝宝生日
        public string baby_birthday { get; set; }
        /// <summary>
        /// Unlike the fields above, this has no comment stating what its values are.
        /// </summary>
        public string baby_sex { get; set; }
        //通用名称
        public string name { get; set; }
        //关联应用名称
        public string AppName { get; set; }
        //应用数量
        public int appCount { get; set; }
        //照片数量
        public int photoCount { get; set; }
        //下载和打印
        public string DownloadCount { get; set; }
        
        //客户所属店铺类型
        public MShopType shoptype { get; set; }
        //客户所属店铺的类型的自定义用户对应值
        /// <summary>
        /// 客户所属店铺类型的自定义用户值的数据集合
        /// </summary>
        public MShopTypeCustomerUser[] users { get; set; }
        //客户样式
        public List<MStyle> Styles { get; set; }

        //头像
        public string HeadPhoto { get; set; }
        //没有照片
        public bool NoPhotos
        {
            get
            {
                return this.photoCount == 0;
            }
        }
        //没有应用
        public bool NoApps
        {
            get
            {
                return this.appCount == 0;
            }
        }

        public bool? is_builded { get; set; }
        public bool? is_auto_build { get; set; }
        public string account_id { get; set; }
        public string account_name { get; set; }
        public string source { get; set; }
        public string remark { get; set; }
        public string budget { get; set; }
        public int row_num { get; set; }
        public string shop_id { get; set; }

        /// <summary>
        /// This backing store is an auto-property, so the value lives in a compiler field behind
        /// it; it is private and only reachable through albumCount.
        /// </summary>
        private int _albumCount { get; set; }
        public int albumCount
        {
            get { return this._albumCount; }
            // Every assignment raises albumCount changed, even when the value is the same.
            set
            {
                this._albumCount = value;
                OnPropertyChanged("albumCount");
            }
        }

        private int _albumGood { get; set; }
        public int albumGood
        {
            get { return this._albumGood; }
            // Every assignment raises albumGood changed, even when the value is the same.
            set
            {
                this._albumGood = value;
                OnPropertyChanged("albumGood");
            }
        }
    }

    /// <summary>
    /// The order of members sets their integer values, so reordering changes any stored or
    /// serialized numbers; ctype maps the members to and from the type strings.
    /// </summary>
    public enum CUSTOMER_TYPE
    {
        /// <summary>
        /// 婚纱
        /// </summary>
        WEDDING,
        /// <summary>
        /// 亲子
        /// </summary>
        BABY,
        /// <summary>
        /// 艺术照
        /// </summary>
        ART,
        /// <summary>
        /// 自定义
        /// </summary>
        CustomerShopType,
        /// <summary>
        /// Names the data layer uses: by the phone fields the app sender reads, the wedding couple,
        /// the parent of a baby and the single customer of an art shoot; CUSTOM is "custom".
        /// </summary>
        Default = WEDDING,
        Parent = BABY,
        Custom = ART,
        CUSTOM = CustomerShopType,
        /// <summary>
        /// The invitation editor's names, by whose phone it fills in: the groom of a wedding, the
        /// parent of a baby (Parent), the customer of an art shoot.
        /// </summary>
        Boy = WEDDING,
        Girl = ART
    }
}
