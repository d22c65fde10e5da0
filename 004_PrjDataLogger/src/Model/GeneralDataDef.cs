using System;
using OscilloscopeBase.CustomizedException;

namespace Prj_DataLogger.Model
{
    /// <summary>
    /// Holds the three action-0002 parameters in the same order they are sent and parsed.
    /// </summary>
    public class LoggerSamplingConfig
    {
        UInt16 samplingPeriod;
        /// <summary>
        /// 量測週期
        /// Sampling period, measured by ms.
        /// ex: 1 ms, 2 ms, ..., 65535 ms
        /// </summary>
        public UInt16 SamplingPeriod
        {
            get { return samplingPeriod; }
            set { samplingPeriod = value; }
        }
        UInt16 samplingDotCount;
        /// <summary>
        /// 量測點數
        /// The number of sampling dots to be done times.
        /// ex: 1,2,...,65535
        /// </summary>
        public UInt16 SamplingDotCount
        {
            get { return samplingDotCount; }
            set { samplingDotCount = value; }
        }
        UseRingBuffer ringBufferConfig;
        /// <summary>
        /// Behavior while sampling records is full.
        /// </summary>
        public UseRingBuffer RingBufferConfig
        {
            get { return ringBufferConfig; }
            set { ringBufferConfig = value; }
        }
        /// <summary>
        /// Member order sets the ordinal sent on the wire: stop is 0, continue is 1.
        /// </summary>
        public enum UseRingBuffer
        {
            StopSamplingWhenMemoryCardFull,
            KeepOnSamplingEvenIfMemoryCardFull
        };

        /// <summary>
        /// Not an ordering: returns 0 only when all three fields match, and -1 otherwise, including
        /// for null.
        /// </summary>
        public int CompareTo(LoggerSamplingConfig config)
        {
            if (null == config)
                return -1;
            if (SamplingPeriod == config.SamplingPeriod
                && SamplingDotCount == config.SamplingDotCount
                && RingBufferConfig == config.RingBufferConfig)
                return 0;
            return -1;
        }
    }

    internal class GeneralDataDef
    {
        public GeneralDataDef()
        {

        }
    }
}
