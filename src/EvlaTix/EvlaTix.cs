// Game code missing from the first commit (EvlaTix UI helpers): chest card states and a counting number label.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace EvlaTix
{
    public enum EClaimedState
    {
        WaitClaimed,
        Claimed,
        OpenClaimed,
    }

    /// <summary>
    /// A number shown in labels that counts to its target: Update (once a frame) moves it by
    /// speed units (VALUE). Shown with the format, clamped to [min, max]; 0 shows as "0".
    /// </summary>
    public class NumberAnim
    {
        public enum IncType
        {
            VALUE,
        }

        private string m_format;
        private long m_min;
        private long m_max;
        private double m_shown;
        private long m_target;
        private float m_speed = 1;
        private List<Text> m_texts = new List<Text>();

        public NumberAnim(IncType incType, string format, long min, long max, long value)
        {
            m_format = format;
            m_min = min;
            m_max = max;
            m_target = Clamp(value);
            m_shown = m_target;
        }

        public void AddUIText(Text text)
        {
            m_texts.Add(text);
            text.text = Format((long)m_shown);
        }

        public void SetSpeed(float speed)
        {
            m_speed = speed;
        }

        public void ChangeTo(long value)
        {
            m_target = Clamp(value);
        }

        public void Update()
        {
            if (m_shown == m_target)
            {
                return;
            }
            m_shown = m_shown < m_target ? Math.Min(m_shown + m_speed, m_target) : Math.Max(m_shown - m_speed, m_target);
            string str = Format((long)m_shown);
            foreach (var text in m_texts)
            {
                if (text != null)
                {
                    text.text = str;
                }
            }
        }

        private long Clamp(long value)
        {
            return Math.Min(Math.Max(value, m_min), m_max);
        }

        private string Format(long value)
        {
            return value == 0 ? "0" : value.ToString(m_format);
        }
    }
}
