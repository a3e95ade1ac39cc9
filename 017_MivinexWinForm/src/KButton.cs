/*
 * A flat Button that switches between six KButtonAppearance style sets as the mouse, the enabled
 * state and the Checked flag change. Each state change goes through the KAppearance setter. It
 * picks the state's appearance, overlays it on a copy of DefaultAppearance through ExpendWith, and
 * copies the merged colors, border and images onto the button. While Checked is true, hover and
 * press events leave the checked look in place. KButtonAppearance is the style record and supports
 * merging and shallow copies.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mivinex.WinForm
{
    public class KButton : Button
    {
        /// <summary>
        /// Visual states that KAppearance can select; each one maps to one of the appearance
        /// properties in _SetAppearance.
        /// </summary>
        public enum KButttonAppearance
        {
            UNABLE,
            MOUSEDOWN,
            NORMAL,
            CHECKED,
            HOVER
        }

        private bool _Checked = false;
        public bool Checked
        {
            get
            {
                return this._Checked;
            }
            set
            {
                // Setting the same value again does nothing. A real change moves the button to the
                // CHECKED or NORMAL look right away.
                if (this._Checked != value)
                {
                    this._Checked = value;

                    this.KAppearance = this.Checked ? KButttonAppearance.CHECKED : KButttonAppearance.NORMAL;
                }
            }
        }

        private KButttonAppearance _KAppearance = KButttonAppearance.NORMAL;

        public KButttonAppearance KAppearance
        {
            get
            {
                return this._KAppearance;
            }
            set
            {
                // The setter reapplies the style on every assignment, even when the state is
                // unchanged. This is how the mouse listeners refresh the look.
                this._KAppearance = value;

                this._SetAppearance(value);

            }
        }

        /// <summary>
        /// NormalIcon, MouseDownIcon and UnableIcon read and write the Icon of their state's
        /// appearance object. They have no effect until that state is applied.
        /// </summary>
        public Image NormalIcon
        {
            get
            {
                return NormalAppearance.Icon;
            }
            set
            {
                NormalAppearance.Icon = value;
            }
        }

        public Image MouseDownIcon
        {
            get
            {
                return MouseDownAppearance.Icon;
            }
            set
            {
                MouseDownAppearance.Icon = value;
            }
        }

        public Image UnableIcon
        {
            get
            {
                return UnableAppearance.Icon;
            }
            set
            {
                UnableAppearance.Icon = value;
            }
        }

        #region Appearance

        /// <summary>
        /// Default holds the base style. Each other object holds only the overrides for its state,
        /// which are merged onto Default at apply time.
        /// </summary>
        private KButtonAppearance _DefaultAppearance = new KButtonAppearance();
        private KButtonAppearance _NormalAppearance = new KButtonAppearance();
        private KButtonAppearance _UnableAppearance = new KButtonAppearance();
        private KButtonAppearance _MouseDownAppearance = new KButtonAppearance();
        private KButtonAppearance _CheckedAppearance = new KButtonAppearance();
        private KButtonAppearance _HoverAppearance = new KButtonAppearance();

        public KButtonAppearance DefaultAppearance
        {
            get
            {
                return this._DefaultAppearance;
            }
        }

        public KButtonAppearance UnableAppearance
        {
            get
            {
                return this._UnableAppearance;
            }
        }

        public KButtonAppearance MouseDownAppearance
        {
            get
            {
                return this._MouseDownAppearance;
            }
        }

        public KButtonAppearance NormalAppearance
        {
            get
            {
                return this._NormalAppearance;
            }
        }

        public KButtonAppearance CheckedAppearance
        {
            get
            {
                return this._CheckedAppearance;
            }
        }

        public KButtonAppearance HoverAppearance
        {
            get
            {
                return this._HoverAppearance;
            }
        }

        private void _SetAppearance(KButttonAppearance kButtonStyles)
        {
            KButtonAppearance appearance = null;

            switch (kButtonStyles)
            {
                case KButttonAppearance.NORMAL:
                    appearance = this.NormalAppearance;
                    break;
                case KButttonAppearance.CHECKED:
                    appearance = this.CheckedAppearance;
                    break;
                case KButttonAppearance.HOVER:
                    appearance = this.HoverAppearance;
                    break;
                case KButttonAppearance.MOUSEDOWN:
                    appearance = this.MouseDownAppearance;
                    break;
                case KButttonAppearance.UNABLE:
                    appearance = this.UnableAppearance;
                    break;
                default:
                    // Reachable only with an integer cast to the enum that matches none of the
                    // five named states.
                    throw new Exception("没有这个样式");
            }

            // The merged result is a fresh clone, so applying a state never changes
            // DefaultAppearance itself.
            _SetAppearance(this.DefaultAppearance.ExpendWith(appearance));
        }

        private void _SetAppearance(KButtonAppearance appearance)
        {
            this.SuspendLayout();

            if (appearance != null)
            {
                this.BackColor = appearance.BackColor;
                // All FlatAppearance back colors are set to the same color so that the built-in
                // flat hover and press tinting cannot override the color chosen for the current
                // state.
                this.FlatAppearance.CheckedBackColor = appearance.BackColor;
                this.FlatAppearance.MouseDownBackColor = appearance.BackColor;
                this.FlatAppearance.MouseOverBackColor = appearance.BackColor;
                this.ForeColor = appearance.ForeColor;
                this.FlatAppearance.BorderColor = appearance.BorderColor;
                // A null BorderSize gives a border width of 0.
                this.FlatAppearance.BorderSize = appearance.BorderSize.HasValue?appearance.BorderSize.Value:0;
                this.BackgroundImage = appearance.BackgroundImage;
                this.Image = appearance.Icon;
            }


            // Passing false resumes layout without forcing an immediate layout pass.
            this.ResumeLayout(false);
        }


        public void SetDefaultAppearance(KButtonAppearance appearance)
        {
            // Replaces the base style object. The button does not repaint until the next state
            // change goes through KAppearance.
            this._DefaultAppearance = appearance;
        }

        #endregion

        public KButton():base()
        {
            // With Selectable off, the button cannot take focus, so clicking it leaves focus where
            // it was. UpdateStyles applies the change.
            this.SetStyle(ControlStyles.Selectable, false); 
            this.UpdateStyles(); 
            this.Init();
        }

        private void Init()
        {
            // Flat style is required for the FlatAppearance colors to take effect, and turning off
            // UseVisualStyleBackColor lets BackColor show.
            this.FlatStyle = FlatStyle.Flat;
            this.UseVisualStyleBackColor = false;
            this._InitListeners();
        }

        private void _InitListeners()
        {
            // MouseDown, MouseEnter and MouseUp change the look only when the button is not
            // checked. MouseUp returns to HOVER because the pointer is still over the button.
            this.MouseDown += (sender, e) =>
            {
                if (!this.Checked)
                    this.KAppearance = KButttonAppearance.MOUSEDOWN;
            };
            this.MouseEnter += (sender, e) =>
            {
                if (!this.Checked)
                    this.KAppearance = KButttonAppearance.HOVER;
            };
            // Leaving always restores the resting look: CHECKED if checked, otherwise NORMAL.
            this.MouseLeave += (sender, e) =>
            {
                if (this.Checked)
                    this.KAppearance = KButttonAppearance.CHECKED;
                else
                    this.KAppearance = KButttonAppearance.NORMAL;
            };
            this.MouseUp += (sender, e) =>
            {
                if (!this.Checked)
                    this.KAppearance = KButttonAppearance.HOVER;
            };
            // A disabled button shows UNABLE whether or not it is checked. Re-enabling restores
            // CHECKED or NORMAL.
            this.EnabledChanged += (sender, e) =>
            {
                if (this.Enabled)
                {
                    if (this.Checked)
                        this.KAppearance = KButttonAppearance.CHECKED;
                    else
                        this.KAppearance = KButttonAppearance.NORMAL;
                }
                else
                    this.KAppearance = KButttonAppearance.UNABLE;
            };
        }
    }

    /// <summary>
    /// Style record for one button state. Color.Empty, a null image or a null BorderSize mean "not
    /// set" and are skipped when merging.
    /// </summary>
    public class KButtonAppearance : IDisposable, ICloneable
    {
        public System.Drawing.Color ForeColor
        {
            get;
            set;
        }
        public System.Drawing.Color BackColor
        {
            get;
            set;
        }

        public System.Drawing.Bitmap BackgroundImage;

        public Image Icon
        {
            get;
            set;
        }

        public Color BorderColor
        {
            get;
            set;
        }

        public int? BorderSize
        {
            get;
            set;
        }

        /// <summary>
        /// Only Icon is disposed. Clones share the same Icon object, so disposing one appearance
        /// disposes the image of every copy made from it.
        /// </summary>
        public void Dispose()
        {
            if (this.Icon != null)
                this.Icon.Dispose();
        }


        public object Clone()
        {
            // The copy is shallow: BackgroundImage and Icon references are shared with the source,
            // while the colors and BorderSize are copied by value.
            return new KButtonAppearance()
            {
                BackgroundImage = BackgroundImage,
                ForeColor = ForeColor,
                BackColor = BackColor,
                BorderColor = BorderColor,
                BorderSize = BorderSize,
                Icon = Icon
            };
        }

        /// <summary>
        /// 返回当前的ButtonStyle，但是用另外一个ButtonStyle来改变这个ButtonStyle的一部分。
        /// </summary>
        /// <param name="appearance"></param>
        /// <returns></returns>
        internal KButtonAppearance ExpendWith(KButtonAppearance appearance)
        {
            // Works on a clone, so the base appearance is never modified.
            KButtonAppearance currentKButtonAppearance = ((KButtonAppearance)this.Clone());

            if (appearance != null)
            {
                // Each field is taken from the override only when it is set. For example, a base
                // with BackColor White merged with an override holding BackColor Empty and
                // ForeColor Red yields White back and Red fore. Because Empty means "not set", an
                // override cannot reset a color to Empty.
                if (appearance.BackColor != currentKButtonAppearance.BackColor && appearance.BackColor != System.Drawing.Color.Empty)
                {
                    currentKButtonAppearance.BackColor = appearance.BackColor;
                }

                if (appearance.ForeColor != currentKButtonAppearance.ForeColor && appearance.ForeColor != System.Drawing.Color.Empty)
                {
                    currentKButtonAppearance.ForeColor = appearance.ForeColor;
                }

                if (appearance.BorderColor != currentKButtonAppearance.BorderColor && appearance.BorderColor != System.Drawing.Color.Empty)
                {
                    currentKButtonAppearance.BorderColor = appearance.BorderColor;
                }

                // A null BorderSize in the override keeps the base value. Any non-null value,
                // including 0, replaces it.
                if (appearance.BorderSize != currentKButtonAppearance.BorderSize)
                {
                    if (appearance.BorderSize.HasValue)
                    {
                        currentKButtonAppearance.BorderSize = appearance.BorderSize;
                    }
                }

                if (appearance.BackgroundImage != currentKButtonAppearance.BackgroundImage && appearance.BackgroundImage != null)
                {
                    currentKButtonAppearance.BackgroundImage = appearance.BackgroundImage;
                }

                if (appearance.Icon != currentKButtonAppearance.Icon && appearance.Icon != null)
                {
                    currentKButtonAppearance.Icon = appearance.Icon;
                }
            }
            // The result is never null, even when appearance is null; in that case it is a plain
            // clone of the base.
            return currentKButtonAppearance;
        }
    }
}
