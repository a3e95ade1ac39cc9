/*
 * Wraps a control in a generic helper that holds a queue of delegates and a System.Timers.Timer
 * set to a 20 ms interval. The non-generic AnimationHelper.Create infers TControl from its
 * argument and reaches the internal generic constructor. _StartAnimation shows the call order: it
 * creates a Form, wraps it, calls CreateAnimation with a Width selector and then calls Start.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Timers;

namespace Mivinex.WinForm.Animations
{
    public class AnimationHelper
    {
        /// <summary>
        /// The private constructor means no instances can be made, so the class only hosts the
        /// Create factory.
        /// </summary>
        private AnimationHelper()
        {
        }
        /// <summary>
        /// 构造动画助手
        /// </summary>
        /// <typeparam name="TControl"></typeparam>
        /// <param name="f"></param>
        /// <returns></returns>
        public static AnimationHelper<TControl> Create<TControl>(TControl f)
        {
            return new AnimationHelper<TControl>(f);
        }
    }
    

    public partial class AnimationHelper<TControl>
    {
        #region Fields

        /// <summary>
        /// Public queue of delegates kept per helper instance.
        /// </summary>
        public Queue<Delegate> actions = new Queue<Delegate>();

        #endregion

        #region Properties

        /// <summary>
        /// 需要操作的控件
        /// </summary>
        public TControl Control { get; set; }

        /// <summary>
        /// 动画计时器
        /// </summary>
        public System.Timers.Timer Timer { get; private set; }
        #endregion

        internal AnimationHelper(TControl control)
        {
            this.Timer = new System.Timers.Timer();
            // The interval is in milliseconds, so 20 gives about 50 timer ticks per second.
            this.Timer.Interval = 20;
            this.Control = control;
        }

        public static void _StartAnimation()
        {
            Form f1 = new Form();

            AnimationHelper<Form> animationHelper = AnimationHelper.Create(f1);

            animationHelper.CreateAnimation(p => p.Width, 500, 3000, 5);
            animationHelper.Start();
        }
    }
}
