/*
 * Lazily created singleton that speaks text aloud through System.Speech, creating the synthesizer
 * on first use.
 */
using System;
using System.Speech.Synthesis;
using HighWayIot.Log4net;

namespace HighWayIot.Common
{
    /// <summary>
    /// 语音播报；语音只在Windows上可用，失败时记录日志
    /// </summary>
    public sealed class SpeechStr
    {
        private static readonly Lazy<SpeechStr> lazy = new Lazy<SpeechStr>(() => new SpeechStr());

        public static SpeechStr Instance
        {
            get { return lazy.Value; }
        }

        private SpeechSynthesizer synthesizer;

        private SpeechStr() { }

        public void SpeakAsync(string text)
        {
            try
            {
                // Creation sits inside the try so a failure to build the synthesizer is logged
                // like a speaking failure; because the field then stays null, the next call tries
                // again.
                if (synthesizer == null)
                {
                    synthesizer = new SpeechSynthesizer();
                }
                // Queues the text and returns at once, while speech plays in the background.
                synthesizer.SpeakAsync(text);
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Error("语音播报失败:" + text, ex);
            }
        }
    }
}
