/*
 * Holds one sampling setup, made of a trigger position, a sampling period, a register index and
 * name, and a trigger condition. CompareTo serves as an equality test against another setup.
 */
namespace Prj_DataTracer.Model
{
    public class TracerSamplingConfig
    {
        private ushort triggerPosition = 1;
        public ushort TriggerPosition
        {
            get { return triggerPosition; }
            set { triggerPosition = value; }
        }

        public ushort SamplingPeriod { get; set; }
        public ushort RegisterIndex { get; set; }
        public string RegisterName { get; set; }

        private TracerTriggerCondition triggerCondition = new TracerTriggerCondition();
        public TracerTriggerCondition TriggerCondition
        {
            get { return triggerCondition; }
            set { triggerCondition = value; }
        }


        /// <summary>
        /// Returns 0 only when the trigger position, period, register index and trigger condition
        /// all match, and -1 otherwise, never a positive value. RegisterName is not compared, and
        /// null gives -1.
        /// </summary>
        public int CompareTo(TracerSamplingConfig config)
        {
            if (config == null)
                return -1;
            else
                return (TriggerPosition == config.TriggerPosition && SamplingPeriod == config.SamplingPeriod && RegisterIndex == config.RegisterIndex && triggerCondition.CompareTo(config.TriggerCondition) == 0) ? 0 : -1;
        }
    }
}
