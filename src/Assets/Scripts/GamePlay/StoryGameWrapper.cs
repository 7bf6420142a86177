/*
 * Runs a story chapter against the server. StartChapter fetches the chapter's asset list,
 * downloads every npc and place-item image into AssetCache keyed by token, and then fetches the
 * current plan. Every chapter reply passes through Take, which checks it with IsValid, replaces
 * the shared state and keeps the plan id. Answers send that plan id with a value, input sends the
 * typed text, and callers get the new state. StartChapter must complete first, because state and
 * planId stay empty until its plan arrives.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using UnityEngine;

namespace Assets.Scripts.GamePlay
{
    /// <summary>
    /// The story mode: loads a chapter's pictures and current plan, then sends each answer, typed
    /// input or continue and turns the reply into the next state.
    /// </summary>
    public class StoryGameWrapper : BaseGameWrapper
    {
        /// <summary>
        /// Set by StartChapter; every later route for answers and input uses it.
        /// </summary>
        int chapterId;
        /// <summary>
        /// The id of the last plan received; a reply without a plan keeps the previous one.
        /// </summary>
        string planId;
        GamePlayScreenState state;

        public override void StartChapter(int chapterId, Action onDataLoaded, Action<string, int, int> onProgress)
        {
            this.chapterId = chapterId;
            Send(RestApi.getAPI_ChapterAssets(chapterId), Constants.JSON_GET_METHOD, null, (string response) =>
            {
                var res = JsonUtility.FromJson<GetChapterAssetsResponse.RootObject>(response);
                // An invalid assets reply stops the chapter here, and onDataLoaded is not called.
                if (!IsValid(res, nameof(RestApi.getAPI_ChapterAssets)))
                    return;
                // Keyed by token, so GameSceneView finds a place's picture by the plan's place token.
                var assets = new Dictionary<string, Asset>();
                foreach (Npc npc in res.payload.npcs)
                    assets[npc.token] = new Asset { srcUrl = npc.image };
                foreach (GetChapterAssetsResponse.Place place in res.payload.places)
                    foreach (Item2 item in place.items)
                        assets[item.token] = new Asset { srcUrl = item.image };
                // The plan is fetched once every download has finished, whether or not all
                // succeeded, because the done flag is ignored.
                AssetCache.instance.EnqueueResAndWait(assets, (bool done) =>
                    Send(RestApi.getAPI_ChapterPlan(chapterId), Constants.JSON_GET_METHOD, null, (string plan) =>
                    {
                        if (Take(plan, nameof(RestApi.getAPI_ChapterPlan)))
                            onDataLoaded();
                    }), onProgress);
            });
        }

        public override GamePlayScreenState GetInitialGamePlayScreenState()
        {
            return state;
        }

        public override void SendAnswer(Action<GamePlayScreenState> OnAnswerReceived)
        {
            // The parameterless form sends answer value 0.
            Answer(0, OnAnswerReceived);
        }

        public override void SendAnswer(int answerId, Action<GamePlayScreenState> OnAnswerReceived)
        {
            // answerId indexes state.answers, which are a1..a10 in order with missing ones
            // skipped, so index 0 sends the value of the first answer present.
            Answer(state.answers[answerId].value, OnAnswerReceived);
        }

        public override void SendInputString(string text, Action<GamePlayScreenState> OnAnswerReceived)
        {
            // The typed text is wrapped in a one-element answers array.
            Reply(RestApi.getAPI_ChapterInput(chapterId), new ChapterDataResponse.InputParamsSelectedAnswer { answers = new[] { text } }, nameof(RestApi.getAPI_ChapterInput), OnAnswerReceived);
        }

        void Answer(int value, Action<GamePlayScreenState> OnAnswerReceived)
        {
            Reply(RestApi.getAPI_ChapterAnswer(chapterId), new ChapterDataResponse.InputParamsAnswer { value = value, api = planId }, nameof(RestApi.getAPI_ChapterAnswer), OnAnswerReceived);
        }

        void Reply(string uri, object body, string call, Action<GamePlayScreenState> OnAnswerReceived)
        {
            Send(uri, Constants.JSON_PUT_METHOD, body, (string response) =>
            {
                // The callback receives the state only when the reply passes IsValid.
                if (Take(response, call))
                    OnAnswerReceived(state);
            });
        }

        bool Take(string response, string call)
        {
            var res = JsonUtility.FromJson<ChapterDataResponse.RootObject>(response);
            if (!IsValid(res, call))
                return false;
            state = new GamePlayScreenState(res);
            // A reply without a plan leaves planId unchanged, so the next answer still refers to
            // the last plan.
            if (res.payload.plan != null)
                planId = res.payload.plan.id;
            return true;
        }

        /// <summary>
        /// A logout or an error reply (shown, then back to the chapter list) stops the caller;
        /// otherwise the session's energy and ads are kept.
        /// </summary>
        internal static bool IsValid(global::poco.BaseRootObject res, string call)
        {
            // The logout check runs first, so a logged-out reply is never shown as an error.
            if (GameManager.Instance.Response_IsLoggedOut(res))
                return false;
            if (GameManager.Instance.Response_HasErrors(res))
            {
                GameManager.Instance.Response_ShowErrors(call, res);
                return false;
            }
            // Energy and ads data are updated from every valid reply's session.
            GameManager.Instance.getGameData().UpdateEnergyInfo(res.session.avatar.energy_daily, res.session.avatar.energy_premium);
            GameManager.Instance.UpdateSessionAdsData(res.session.ads);
            return true;
        }

        internal static void Send(string uri, string method, object body, Action<string> onResponse)
        {
            // Every call carries the auth headers built from the current game data.
            ClientServerManager.SendServerCall(new CSRequestHelper
            {
                Uri = uri,
                Method = method,
                Headers = GameManager.Instance.getGameData().buildAuthDict(),
                Body = body
            }, onResponse);
        }
    }
}
