using System;
using System.Collections.Generic;
using ChapterDataResponse;

namespace Assets.Scripts.GamePlay
{
    /// <summary>
    /// What GamePlayScreen shows of one chapter reply: the place, the plan's elements, the choice's
    /// answers a1..a10 in order, the input asked for, and the events (bank, chapter end).
    /// </summary>
    [Serializable]
    public class GamePlayScreenState
    {
        public Place place;
        public List<Element> elements = new List<Element>();
        public List<TextItem> answers = new List<TextItem>();
        public InputLabel input;
        public Events events;

        public GamePlayScreenState(RootObject response)
        {
            place = response.payload.place;
            events = response.payload.events;
            if (response.payload.plan == null || response.payload.plan.elements == null)
                return;
            elements = response.payload.plan.elements;
            foreach (Element el in elements)
            {
                if (el.type == "choice" && el.texts != null)
                {
                    Texts t = el.texts;
                    foreach (TextItem answer in new[] { t.a1, t.a2, t.a3, t.a4, t.a5, t.a6, t.a7, t.a8, t.a9, t.a10 })
                        if (answer != null)
                            answers.Add(answer);
                }
                if (el.type == "input" && el.inputs != null)
                    input = el.inputs.a1;
            }
        }
    }
}
