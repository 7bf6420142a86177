// Stand-in for iTween: MoveBy (local, relative), ScaleTo (localScale) and ValueTo over simulated
// time with Hash arguments; onupdate/oncomplete go to their target by SendMessage. A tween is
// dropped when its object is destroyed or deactivated (so ping-pong loops run until then).
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class iTween
{
	public enum EaseType { easeInQuad, easeOutQuad, easeInOutQuad, easeInElastic, easeInOutQuint }
	public enum LoopType { none, loop, pingPong }

	static readonly List<Tween> running = new List<Tween>();

	static iTween() { EngineLoop.Tick += dt => DOTween.Run(running, dt); }

	public static Hashtable Hash(params object[] args)
	{
		var h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	public static void MoveBy(GameObject target, Hashtable args)
	{
		var tr = target.transform;
		var a = Args(args);
		Launch(target, a, DOTween.V(tr, () => tr.localPosition, p => tr.localPosition = p,
			new Vector3(N(a, "x"), N(a, "y"), N(a, "z")), 0).SetRelative());
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		var tr = target.transform;
		var a = Args(args);
		Launch(target, a, DOTween.V(tr, () => tr.localScale, s => tr.localScale = s, (Vector3)a["scale"], 0));
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		var a = Args(args);
		var u = a["onupdate"] as string;
		var ut = a["onupdatetarget"] as GameObject ?? target;
		// Only float from and to values work here; iTween's ValueTo also tweens Vector3 and Color.
		Launch(target, a, DOTween.F(null, () => N(a, "from"), v => { if (u != null) ut.SendMessage(u, v); }, N(a, "to"), 0));
	}

	static Hashtable Args(Hashtable args) => new Hashtable(args, StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// A missing key reads as 0, so a tween given no "time" has no duration, unlike iTween, whose
	/// default time is one second.
	/// </summary>
	static float N(Hashtable a, string key) => a[key] == null ? 0 : Convert.ToSingle(a[key]);

	static void Launch(GameObject go, Hashtable a, Tween t)
	{
		DOTween.running.Remove(t);
		t.target = go;
		t.needsActive = true;
		t.duration = N(a, "time");
		t.delay = N(a, "delay");
		if (a["easetype"] is object e) t.ease = (int)(e as EaseType? ?? Enum.Parse<EaseType>((string)e)) + 1;
		if (a["looptype"] is object l) t.loop = (int)(l as LoopType? ?? Enum.Parse<LoopType>((string)l));
		if (a["oncomplete"] is string c)
		{
			var ct = a["oncompletetarget"] as GameObject ?? go;
			var p = a["oncompleteparams"];
			t.onComplete = () => ct.SendMessage(c, p);
		}
		running.Add(t);
	}
}
