using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Mivinex.WinForm.Animations
{
    /// <summary>
    /// AnimationHelper's queue: property animations played one after another on Timer.
    /// </summary>
    public partial class AnimationHelper<TControl>
    {
        /// <summary>
        /// 添加动画：每个计时周期把属性向 targetValue 移动 step，到达目标或超过 duration 毫秒后结束
        /// </summary>
        public void CreateAnimation(Expression<Func<TControl, int>> property, int targetValue, int duration, int step)
        {
            var info = (PropertyInfo)((MemberExpression)property.Body).Member;
            double elapsed = 0;
            // Each queued action makes one step and returns true when its animation is over.
            actions.Enqueue(new Func<bool>(() =>
            {
                int value = (int)info.GetValue(Control);
                int next = value < targetValue ? Math.Min(value + step, targetValue) : Math.Max(value - step, targetValue);
                info.SetValue(Control, next);
                elapsed += Timer.Interval;
                return next == targetValue || elapsed >= duration;
            }));
        }

        /// <summary>
        /// 开始播放队列中的动画；队列为空时计时器停止
        /// </summary>
        public void Start()
        {
            // A control as SynchronizingObject brings Elapsed onto its UI thread.
            Timer.SynchronizingObject = Control as ISynchronizeInvoke;
            Timer.Elapsed += (sender, e) =>
            {
                if (actions.Count == 0)
                    Timer.Stop();
                else if ((bool)actions.Peek().DynamicInvoke())
                    actions.Dequeue();
            };
            Timer.Start();
        }
    }
}
