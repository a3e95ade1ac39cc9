/*
 * Keeps an ordered, key-addressable set of pictures loaded from file paths and controls how much
 * image memory they hold around a "current" picture. Each picture can hold a full-size image, a
 * thumbnail scaled to the list's size limit, or neither. ResetCurrentPicture queues work on the
 * thread pool that reports the chosen picture through a callback. It then walks the whole list,
 * loading full images near the current position, thumbnails in a wider band and releasing
 * everything else. Add, Remove, Clear and that background pass share one lock, so the dictionary
 * and list change together.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Drawing;

namespace Mivinex.WinForm
{
  
    public class KPictureList : IEnumerable<KPictureList.KPicture>, IDisposable
    {
        /// <summary>
        /// The dictionary and list hold the same pictures; the dictionary gives lookup by key and
        /// the list gives order and positions for the buffering window.
        /// </summary>
        Dictionary<string, KPicture> dic = new Dictionary<string, KPicture>();
        List<KPicture> list = new List<KPicture>();

        private int _BufferedPictureCountLimit = 3;

        private Size _SmallPictureSizeLimit = new Size(200, 200);

        private int _BufferedSmallPictureCountLimit = 50;

        private KPicture _CurrentPicture;

        private object _ResetBufferLock = new object();
        /// <summary>
        /// Returns at once; all work runs later on a thread-pool thread while holding
        /// _ResetBufferLock, so the callback also runs there and not on the UI thread. A null
        /// callback is replaced with a no-op so it can be called without checks.
        /// </summary>
        internal void ResetCurrentPicture(KPicture pic = null, GetPictureCallback callback = null, bool requireBigImage = false)
        {
            if (callback == null) callback = (p, b) => { };
            ThreadPool.QueueUserWorkItem((state) =>
                {
                    lock (_ResetBufferLock)
                    if (Count > 0)
                    {
                        if (pic != null)
                        {
                            _CurrentPicture = pic;
                            if (pic.Image != null)
                            {
                                // The second callback argument is true only when a thumbnail is
                                // handed over because the full image is not loaded and not
                                // required.
                                callback(pic, false);
                            }
                            else
                            {
                                if (requireBigImage) //Require Big Image
                                {
                                    _CurrentPicture.EnsureAllImage();
                                    callback(pic, false);
                                }
                                else
                                {
                                    if (pic.SmallImage != null)
                                    {
                                        callback(pic, true);
                                    }
                                    else
                                    {
                                        _CurrentPicture.EnsureAllImage();
                                        callback(pic, false);
                                    }
                                }
                            }
                        }

                        // With a null pic the window centers on CurrentPicture, which falls back
                        // to the first item. Example: index 10 and limit 3 give pictureStart 9, so
                        // items 9 to 12 get full images; limit 50 gives smallPictureStart -15,
                        // clamped to 0, so items 0 to 59 outside that range get thumbnails and the
                        // rest are cleared.
                        var index = list.IndexOf(CurrentPicture);
                        var pictureStart = index - this._BufferedPictureCountLimit / 2;
                        pictureStart = pictureStart > 0 ? pictureStart : 0;
                        var smallPictureStart = index - this._BufferedSmallPictureCountLimit / 2;
                        smallPictureStart = smallPictureStart > 0 ? smallPictureStart : 0;
                        int count = Count;

                        for (int i = 0; i < count; i++)
                        {
                            if (i >= pictureStart && i < index + this._BufferedPictureCountLimit)
                            {
                                list[i].EnsureAllImage();
                            }
                            else if (i >= smallPictureStart && i < index + this._BufferedSmallPictureCountLimit)
                            {
                                list[i].EnsureSmallImage();
                            }
                            else
                            {
                                list[i].Clear();
                            }
                        }
                    }
                });
        }

        public KPicture CurrentPicture
        {
            get
            {
                // The first picture becomes current the first time this is read while the list has
                // items.
                if (_CurrentPicture == null && Count > 0)
                    _CurrentPicture = list[0];
                return _CurrentPicture;
            }
        }

        public int BufferedPictureCountLimit
        {
            get { return _BufferedPictureCountLimit; }
            set { _BufferedPictureCountLimit = value; }
        }

        public Size SmallPictureSizeLimit
        {
            get { return _SmallPictureSizeLimit; }
            set { _SmallPictureSizeLimit = value; }
        }

        public int BufferedSmallPictureCountLimit
        {
            get { return _BufferedSmallPictureCountLimit; }
            set { _BufferedSmallPictureCountLimit = value; }
        }

        /// <summary>
        /// A duplicate key makes dic.Add throw before list.Add runs, so the two collections stay in
        /// step.
        /// </summary>
        public void Add(string key, string path)
        {
            KPicture kp = new KPicture(key, path);
            kp.Parent = this;
            lock (_ResetBufferLock)
            {
                dic.Add(key, kp);
                list.Add(kp);
            }
        }

        public bool ContainsKey(string key)
        {
            return dic.ContainsKey(key);
        }

        public ICollection<string> Keys
        {
            get
            {
                return dic.Keys;
            }
        }

        /// <summary>
        /// Returns true whether or not the key was found. The removed picture releases its images,
        /// and the current picture is reset so the getter falls back to the first item.
        /// </summary>
        public bool Remove(string key)
        {
            KPicture kp;
            if (TryGetValue(key, out kp))
            {
                lock (_ResetBufferLock)
                {
                    list.Remove(kp);
                    dic.Remove(key);
                    if (_CurrentPicture == kp) _CurrentPicture = null;
                    kp.Clear();
                }
            }
            return true;
        }

        public bool TryGetValue(string key, out KPicture picture)
        {
            return dic.TryGetValue(key, out picture);
        }

        public KPicture this[string key]
        {
            get { return dic[key]; }
        }

        public KPicture this[int index]
        {
            get { return list[index]; }
        }

        public int IndexOf(KPicture kPicture)
        {
            return list.IndexOf(kPicture);
        }

        /// <summary>
        /// Releases every picture's images before emptying both collections.
        /// </summary>
        public void Clear()
        {
            lock (_ResetBufferLock)
            {
                foreach (var kp in list) kp.Clear();
                dic.Clear();
                list.Clear();
                _CurrentPicture = null;
            }
        }

        public int Count { get { return list.Count; } }

        public IEnumerator<KPicture> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        /// <summary>
        /// isBuffered is true when the picture is delivered with only its thumbnail loaded.
        /// </summary>
        public delegate void GetPictureCallback(KPicture picture, bool isBuffered);

        /// <summary>
        /// Disposes each picture's images but leaves the pictures in the collections.
        /// </summary>
        public void Dispose()
        {
            foreach (var pic in this)
            {
                pic.Dispose();
            }
        }

        /// <summary>
        /// One entry of the list: a key, a file path and the full and thumbnail images, which are
        /// created on demand and released by the owning list's buffering pass.
        /// </summary>
        public class KPicture : IDisposable, ICloneable
        {
            public KPictureList Parent { get; internal set; }

            public string Key { get; private set; }

            public Image Image { get; private set; }

            

            public Image SmallImage { get; private set; }

            public string Path { get; set; }

            public delegate void PictureLoadHandler();

            public event PictureLoadHandler PictureLoad;

            public delegate void SmallPictureLoadHandler();

            public event SmallPictureLoadHandler SmallPictureLoad;

            public KPicture(string key, string path)
            {
                Key = key;
                Path = path;
            }

            public void Dispose()
            {
                if (this.Image != null)
                    this.Image.Dispose();
                if (this.SmallImage != null)
                    this.SmallImage.Dispose();
            }

            /// <summary>
            /// Disposes and drops the full image so it can be loaded again from Path later.
            /// </summary>
            public void ClearBigImage()
            {
                if (this.Image != null)
                {
                    this.Image.Dispose();
                    this.Image = null;
                }
            }

            public void ClearSmallImage()
            {
                if (this.SmallImage != null)
                {
                    this.SmallImage.Dispose();
                    this.SmallImage = null;
                }
            }

            public object Clone()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Synchronized locks on this picture, so two threads cannot load its full image at
            /// once. Any failure to read the file returns false and leaves Image null; Size is
            /// updated only after a successful load.
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]
            internal bool _LoadBigImage()
            {
                if (this.Image != null) return true;
                try
                {
                    this.Image = Image.FromFile(this.Path);
                    this.Size = this.Image.Size;
                    
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// Reuses the full image if loaded; otherwise it reads the file into a temporary image
            /// that is disposed afterwards. The thumbnail is stretched to exactly the parent's
            /// SmallPictureSizeLimit, so Parent must be set, as Add does. Failures return false.
            /// </summary>
            internal bool _LoadSmallImage()
            {
                if (this.SmallImage != null) 
                  return true;
                try
                {
                    Image image;
                    if (Image != null)
                    {
                        image = this.Image;
                    }
                    else
                    {
                        image = Image.FromFile(this.Path);
                    }
                    var size = this.Parent.SmallPictureSizeLimit;
                    var smallImage = new Bitmap(size.Width, this.Parent.SmallPictureSizeLimit.Height);
                    using (var g = Graphics.FromImage(smallImage))
                    {
                        g.DrawImage(image, 0, 0, smallImage.Width, smallImage.Height);
                    }
                    this.SmallImage = smallImage;
                    if (Image == null)
                    {
                        image.Dispose();
                    }
                    return true;
                }
                catch 
                { 
                    return false;
                }
            }

            internal void Clear()
            {
                this.ClearBigImage();
                this.ClearSmallImage();
            }

            /// <summary>
            /// Loads the full image first so the thumbnail can be drawn from it rather than from a
            /// second file read.
            /// </summary>
            internal void EnsureAllImage()
            {
                this._LoadBigImage();
                this._LoadSmallImage();
            }

            /// <summary>
            /// Used for the outer band of the buffering window, so the full image is released once
            /// the thumbnail exists.
            /// </summary>
            internal void EnsureSmallImage()
            {
                this._LoadSmallImage();
                this.ClearBigImage();
            }
            public Size Size { get; private set; }
        }
    }
}
