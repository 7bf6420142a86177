/*
 * Builds a Unity scene from code for the game's screens and then answers typed commands against
 * it. Build resets the engine loop and creates the tagged camera, canvas and panel. It then loads
 * the settings, wakes the loader, the spawner with its pools, every screen and the doll, and runs
 * the loop for twice Settle. Node creates objects inactive, Add attaches components and Wire fills
 * their null serialized engine-typed fields with named child objects, and only then does Wake
 * activate them, so Awake sees filled fields. Execute finds targets among the canvas's active
 * components and returns the log lines written during the command plus its output. Build has to
 * run before any command, because it fills the static canvas, prefabs and screens that commands
 * read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Assets.Scripts.DressUp;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

// The Unity player's part: builds the scene the scripts expect, runs frames, takes typed commands.
public static class Host
{
	/// <summary>
	/// Public and private instance members; Wire adds DeclaredOnly so that each class level in the
	/// hierarchy is read once.
	/// </summary>
	const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
	/// <summary>
	/// Seconds of engine time run after each click, type, toggle or key command; Build runs twice
	/// this amount so startup chains can finish.
	/// </summary>
	const float Settle = 1.5f;

	/// <summary>
	/// Each type gets its own root object under the canvas and is recorded in screens, and Show
	/// reports active screens in this order.
	/// </summary>
	static readonly Type[] Screens = {
		typeof(LoadingPanel), typeof(SplashScreen), typeof(TitleScreen), typeof(LoginScreen), typeof(RecoverPasswordScreen),
		typeof(ChapterScreen), typeof(ChapterTitleScreen), typeof(GamePlayScreen), typeof(GameSceneView), typeof(GamePlayPhoneCall),
		typeof(GameOptionsScreen), typeof(EndOfChapter), typeof(MenuScreen), typeof(SettingsScreen), typeof(MyAccountScreen),
		typeof(AlreadyHaveWelsanoAccount), typeof(SignupWelsanoAccount), typeof(SupportScreen), typeof(SupportSubScreen),
		typeof(LanguageScreen), typeof(InAppPurchaseScreen), typeof(FreeApScreen), typeof(PicturePageScreen), typeof(OurGamesScreen),
		typeof(DressUpScreen), typeof(DressUpPopupScreen), typeof(UpdatePopup), typeof(InfoPanel), typeof(PopupScreen) };

	// Spawner pools by prefab name, each prefab carrying what its spawner reads.
	static readonly (string name, Type[] types)[] Pools = {
		("SeasonData", new[] { typeof(DisplaySeason) }), ("Chapter", new[] { typeof(DisplayChapter) }),
		("Lang1", new[] { typeof(DisplayLanguage) }), ("FAQ", new[] { typeof(DisplayFAQQuestion) }), ("InApp", new[] { typeof(DisplayInApp) }),
		("BodyElement", new[] { typeof(Image) }), ("ButtonItemCategory", new[] { typeof(Button), typeof(Image) }),
		("ButtonCloth", new[] { typeof(ButtonCloth), typeof(Button), typeof(Image) }) };

	// Prefab fields: the component their user reads from the copy.
	static readonly Dictionary<string, Type> PrefabFields = new Dictionary<string, Type> {
		["picturePrefab"] = typeof(DisplayPicture), ["ourGamePrefab"] = typeof(DisplayOurGame), ["rewardPrefab"] = typeof(RandomRewardView),
		["calendarRewardNormalPrefab"] = typeof(CalendarRewardView), ["calendarRewardGrayPrefab"] = typeof(CalendarRewardView),
		["chapterObject"] = typeof(DisplayChapter), ["langObject"] = typeof(DisplayLanguage), ["gameManager"] = typeof(GameManager) };

	// Fields read through .parent (number of holders above them) and fields that sit inside another field's object.
	static readonly Dictionary<string, int> Holders = new Dictionary<string, int> {
		["txtBanner"] = 1, ["textMyInformation"] = 1, ["imageView"] = 1, ["txtCalendarRewardBonus"] = 2, ["chapterObjectParent"] = 2 };
	/// <summary>
	/// Maps a field to the field whose object holds it. For list fields, the holder is the item
	/// with the same index, so answerTexts item 1 is made under answerButtons item 1.
	/// </summary>
	static readonly Dictionary<string, string> Inside = new Dictionary<string, string> {
		["answerTexts"] = "answerButtons", ["speakerTexts"] = "rows", ["lineTexts"] = "rows",
		["textInputLabel"] = "inputForm", ["inputField"] = "inputForm", ["inputMessage"] = "messageForm" };
	/// <summary>
	/// After wiring, these component types get a CustomizeUI with css class 0 on their own object
	/// and on every wired component's object.
	/// </summary>
	static readonly Type[] Themed = { typeof(DisplayInApp), typeof(DisplayFAQQuestion) };

	/// <summary>
	/// canvas is the root that Find searches. prefabs is an inactive root, so prefab objects made
	/// under it stay inactive in the hierarchy.
	/// </summary>
	static Transform canvas, prefabs;
	/// <summary>
	/// Holds the components added for the screen types, in creation order, including PromoteGame;
	/// Show filters this list.
	/// </summary>
	static readonly List<Component> screens = new List<Component>();

	/// <summary>
	/// When apiBaseUrl is given, it replaces that key in the Settings JSON before the GameManager
	/// receives the config.
	/// </summary>
	public static void Build(string apiBaseUrl = null)
	{
		// Clearing the loop state and the screens list lets Build run again without stale screens
		// being reported.
		EngineLoop.Reset();
		screens.Clear();
		// A root object is tagged inside the wire step while it is still inactive, and only then
		// activated.
		Wake(Node("UICamera", null, typeof(Camera)), g => g.tag = "UICamera");
		Wake(Node("UICanvas", null, typeof(Canvas)), g => { g.tag = "UICanvas"; ((RectTransform)g.transform).sizeDelta = new Vector2(1080, 1920); });
		// GameObject.Find only returns active objects, so it can locate the canvas only after its
		// Wake.
		canvas = GameObject.Find("UICanvas").transform;
		// Panel is parented straight to the active canvas, so it is active at once and needs no
		// Wake.
		Node("Panel", canvas, typeof(Animator), typeof(Animation)).tag = "Panel";
		prefabs = Node("Prefabs", null).transform;

		var config = Resources.Load<TextAsset>("Settings");
		if (apiBaseUrl != null)
		{
			// The edited JSON is serialized into a new TextAsset, so Config sees the override
			// through configJSON.text.
			var json = JObject.Parse(config.text);
			json["apiBaseUrl"] = apiBaseUrl;
			config = new TextAsset(json.ToString());
		}
		// Adding Loader wires its null gameManager field to a prefab carrying a GameManager (see
		// PrefabFields), and the config is set on it before Loader is activated.
		Wake(Node("Loader", null), g => Add(g, typeof(Loader)).GetComponent<Loader>().gameManager.GetComponent<GameManager>().configJSON = config);
		// Each pool's prefab is an inactive object under prefabs carrying the listed components,
		// which copies of it keep.
		Wake(Node("Spawner", null, typeof(Spawner)), g => g.GetComponent<Spawner>().caches =
			Pools.Select(p => new ObjectCache { prefab = Prefab(p.name, p.types) }).ToArray());
		// Registers a prefab holding a NativeAdView with the engine loop under the native ad's
		// resource path.
		EngineLoop.RegisterPrefab("Prefabs/NativeAds/NativeAd-FreePA", Prefab("NativeAd-FreePA", typeof(NativeAdView)));

		// PromoteGame is appended after the screens. Each object is wired while inactive, then
		// parented to the canvas and activated.
		foreach (var type in Screens.Append(typeof(PromoteGame)))
			Wake(Node(type.Name, null), g => screens.Add(Add(g, type)), canvas);
		// Woken on the canvas, then moved where they sit: the promote block in the chapter list, our games in the menu.
		PromoteGame.instance.transform.SetParent(ChapterScreen.instance.chapterObjectParent, false);
		// Under MenuScreen, the our-games screen is active in the hierarchy only while the menu
		// is.
		OurGamesScreen.instance.transform.SetParent(MenuScreen.instance.transform, false);
		// Both doll managers are added before the object is activated, so neither wakes without
		// the other.
		Wake(Node("Doll", null), g => { Add(g, typeof(SkinChooserUIManager)); Add(g, typeof(DressManager)); }, canvas);
		// Runs 3 seconds of engine time so the startup calls triggered by waking can complete.
		EngineLoop.Run(2 * Settle);
	}

	// A new object, inactive until Wake when it has no parent yet.
	static GameObject Node(string name, Transform parent, params Type[] types)
	{
		var g = new GameObject(name);
		// Without a parent, the object starts inactive so components added next do not wake before
		// wiring; with a parent it follows that parent's active state.
		if (parent == null) g.SetActive(false);
		else g.transform.SetParent(parent, false);
		foreach (var t in types) Add(g, t);
		return g;
	}

	/// <summary>
	/// The order is wire, then reparent, then activate; activating last means Awake and OnEnable
	/// run on an already wired object.
	/// </summary>
	static void Wake(GameObject g, Action<GameObject> wire, Transform parent = null)
	{
		wire(g);
		if (parent != null) g.transform.SetParent(parent, false);
		g.SetActive(true);
	}

	static GameObject Prefab(string name, params Type[] types) => Node(name, prefabs, types);

	static Component Add(GameObject g, Type t)
	{
		// Only an exact type match is reused, so a subclass already on the object does not count.
		// Every Image also gets an AspectRatioFitter.
		var c = g.GetComponents<Component>().FirstOrDefault(x => x.GetType() == t) ?? g.AddComponent(t);
		if (t == typeof(Image)) Add(g, typeof(AspectRatioFitter));
		// Only the game's own types get their fields wired; engine components such as Image or
		// Button are left as they are.
		if (t.Assembly == typeof(GameManager).Assembly) Wire(c);
		if (t == typeof(PopupScreen))
		{
			// The title is themed and three buttons are made: OK in the single-button row, Yes and
			// No in the yes/no row. Show lists popup buttons by these names.
			Theme(((PopupScreen)c).txtTitle.gameObject, UICssClass.popup_dialog_text_color);
			foreach (var b in new[] { "OK", "Yes", "No" }) Node(b, (b == "OK" ? ((PopupScreen)c).singleButtonRow : ((PopupScreen)c).yesNoButtonRow).transform, typeof(Button));
		}
		// Wire has just filled uiBlocker, so Field returns the object that was created for it.
		if (t == typeof(LoadingPanel)) Theme((GameObject)Field(c, "uiBlocker"), UICssClass.popup_dialog_background_color);   // awake at load
		if (t == typeof(TitleScreen))
		{
			// The title screen gets a child text "Play" whose LocalizedLabel key is PLAY.
			var label = Node("Play", g.transform, typeof(Text), typeof(LocalizedLabel));
			label.GetComponent<Text>().text = "Play";
			Set(label.GetComponent<LocalizedLabel>(), "localizedKey", "PLAY");
		}
		return c;
	}

	// Every null serialized field of an engine type gets an object of that type, named after the field.
	static void Wire(Component c)
	{
		// Collects fields level by level, from the concrete type up to but excluding
		// MonoBehaviour, keeping public fields and those marked SerializeField.
		var fields = new List<FieldInfo>();
		for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			fields.AddRange(t.GetFields(All | BindingFlags.DeclaredOnly).Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))));
		// OrderBy is stable and puts false before true, so fields listed in Inside come after
		// their holders and otherwise keep declaration order.
		foreach (var f in fields.OrderBy(f => Inside.ContainsKey(f.Name)))
		{
			// Fields that already have a value or are marked NonSerialized are left unchanged.
			if (f.GetValue(c) != null || f.IsDefined(typeof(NonSerializedAttribute))) continue;
			var ft = f.FieldType;
			bool list = ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>);
			var et = ft.IsArray ? ft.GetElementType() : list ? ft.GetGenericArguments()[0] : ft;
			// Only engine object element types are filled; TextAsset fields are also left null.
			if (!typeof(UnityEngine.Object).IsAssignableFrom(et) || et == typeof(TextAsset)) continue;
			// A single field gets one object with index -1, named exactly after the field.
			if (!ft.IsArray && !list) { f.SetValue(c, Make(c, f.Name, et, -1)); continue; }
			// Arrays and List<T> fields get three items, named field0, field1 and field2.
			var items = Enumerable.Range(0, 3).Select(i => Make(c, f.Name, et, i)).ToArray();
			// An array is constructed with length 3, and a list with its parameterless constructor
			// before items are added.
			var value = (IList)Activator.CreateInstance(ft, ft.IsArray ? new object[] { 3 } : null);
			for (int i = 0; i < 3; i++) if (ft.IsArray) value[i] = items[i]; else value.Add(items[i]);
			f.SetValue(c, value);
		}
		if (Themed.Contains(c.GetType()))
			foreach (var g in fields.Select(f => f.GetValue(c)).OfType<Component>().Select(x => x.gameObject).Append(c.gameObject)) Theme(g, 0);
	}

	static UnityEngine.Object Make(Component owner, string field, Type t, int index)
	{
		// A sprite over a blank 4x4 texture, with default rect and pivot.
		if (t == typeof(Sprite)) return Sprite.Create(new Texture2D(4, 4), default, default);
		// The shader is looked up by the field's name.
		if (t == typeof(Material)) return new Material(Shader.Find(field));
		if (field == "rectTransform") return owner.transform;
		if (field == "canvasGroup") return Add(owner.gameObject, t);
		// Each prefab-backed field gets its own inactive object under prefabs, carrying the mapped
		// component.
		if (PrefabFields.TryGetValue(field, out var pt)) return Prefab(field, pt);
		// A matching component already on the owner is reused. Transform is excluded because every
		// object has one, so Transform fields get a new child instead.
		var own = owner.gameObject.GetComponents<Component>().FirstOrDefault(t.IsInstanceOfType);
		if (own && !(own is Transform)) return own;
		var parent = owner.transform;
		// Fields in Inside are placed under their holder's object, or under the list item at the
		// same index.
		if (Inside.TryGetValue(field, out var holder))
		{
			var h = Field(owner, holder);
			if (h is IList l) h = l[index];
			parent = h is GameObject hg ? hg.transform : ((Component)h).transform;
		}
		// Fields not listed get depth 0. For txtCalendarRewardBonus, depth 2 creates Holder0 and
		// Holder1 under the owner and the field under Holder1, so its parent.parent is Holder0.
		Holders.TryGetValue(field, out int depth);
		for (int i = 0; i < depth; i++) parent = Node(field + "Holder" + i, parent).transform;
		var g = Node(index < 0 ? field : field + index, parent);
		// The chest animation object gets a glow child, which in turn contains a chest child.
		if (field == "chestAnimation") Node("chest", Node("glow", g.transform).transform);
		// chapterObjectParent has depth 2, so parent is its Holder1; layout groups go on the
		// object and on Holder1, and scroll rects go on both holders.
		if (field == "chapterObjectParent")
		{
			Add(g, typeof(VerticalLayoutGroup));
			Add(parent.gameObject, typeof(VerticalLayoutGroup));
			Add(parent.gameObject, typeof(ScrollRectEx));
			Add(parent.parent.gameObject, typeof(ScrollRectEx));
		}
		if (field == "startScrollView") Add(g, typeof(GridLayoutGroup));
		// Returns the object itself, its transform, or a component of the requested type added to
		// it.
		return t == typeof(GameObject) ? g : t == typeof(Transform) || t == typeof(RectTransform) ? g.transform : Add(g, t);
	}

	/// <summary>
	/// Objects without a Text get an Image. The CustomizeUI then records the css class and whether
	/// it styles text or an image.
	/// </summary>
	static void Theme(GameObject g, UICssClass css)
	{
		bool text = g.GetComponent<Text>() != null;
		if (!text) Add(g, typeof(Image));
		var ui = Add(g, typeof(CustomizeUI));
		Set(ui, "cssClass", css);
		Set(ui, "componentType", text ? ComponentType.Text : ComponentType.Image);
	}

	static void Set(object o, string field, object value) => o.GetType().GetField(field, All).SetValue(o, value);

	// Active instances of a component type (by short or full name), in hierarchy order.
	static List<Component> Find(string name) => canvas.GetComponentsInChildren<Component>()
		.Where(c => c.GetType().Name == name || c.GetType().FullName == name).ToList();

	/// <summary>
	/// The spec has the form Type#n.member. The last dot splits off the member, so full type names
	/// with dots work. For example, DisplayChapter#2.Open targets the second active DisplayChapter.
	/// </summary>
	static Component Target(string spec, out string member)
	{
		int dot = spec.LastIndexOf('.');
		member = spec.Substring(dot + 1);
		var type = spec.Substring(0, dot).Split('#');
		var found = Find(type[0]);
		// n is 1-based and defaults to the first match in hierarchy order.
		int n = type.Length > 1 ? int.Parse(type[1]) : 1;
		if (n > found.Count) throw new Exception("no active " + spec.Substring(0, dot));
		return found[n - 1];
	}

	static object Field(Component c, string name) => c.GetType().GetField(name, All).GetValue(c);

	public static string Execute(string commandLine)
	{
		// The log count is recorded first, so only lines logged during this command are returned.
		int logStart = EngineLoop.Log.Count;
		var output = new StringBuilder();
		// The split produces at most three parts, so the third keeps its spaces. For example,
		// "type X.field a b" sets the text "a b".
		var words = commandLine.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		try
		{
			switch (words.Length == 0 ? "" : words[0])
			{
				case "": return "";
				case "click": Click(words[1], words.Length > 2 ? words[2] : null); break;
				// Sets the text of the InputField named by the member; with no text given, the
				// field is emptied.
				case "type": ((InputField)Field(Target(words[1], out var f), f)).text = words.Length > 2 ? words[2] : ""; break;
				// Any word other than "on" turns the toggle off.
				case "toggle": ((Toggle)Field(Target(words[1], out var t), t)).isOn = words[2] == "on"; break;
				// Only "key escape" matches this case; any other key falls through to the
				// unknown-command message.
				case "key" when words.Length > 1 && words[1] == "escape": EngineLoop.PressKey(KeyCode.Escape); break;
				// Invariant culture makes "0.5" parse the same under every locale.
				case "wait": EngineLoop.Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
				case "show": output.Append(Show()); break;
				case "quit": break;
				default: output.AppendLine("unknown command: " + words[0]); break;
			}
			// Interactive commands are followed by Settle seconds of engine time. A command that
			// threw skips this and reports the error.
			if (words[0] == "click" || words[0] == "type" || words[0] == "toggle" || words[0] == "key") EngineLoop.Run(Settle);
		}
		catch (Exception e) { output.AppendLine("error: " + e.Message); }
		// Only the command output is echoed to the console, while the returned text also includes
		// the new log lines.
		Console.Write(output);
		return string.Join("", EngineLoop.Log.Skip(logStart).Select(l => l + "\n")) + output;
	}

	// Calls a method as a button's onClick would; an InputField/Toggle argument is named by its field.
	static void Click(string spec, string arg)
	{
		var c = Target(spec, out var name);
		MethodInfo m = null;
		// Walks from the runtime type toward object and takes the first method with this name and
		// at most one parameter at the most derived level.
		for (var t = c.GetType(); m == null && t != null; t = t.BaseType)
			m = t.GetMethods(All | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
		if (m == null) throw new Exception("no method " + spec);
		var ps = m.GetParameters();
		// No parameter passes nothing. An engine object parameter takes the target's field named
		// by arg, an int parameter parses arg, and anything else gets arg as a string.
		object value = ps.Length == 0 ? null
			: typeof(UnityEngine.Object).IsAssignableFrom(ps[0].ParameterType) ? Field(c, arg)
			: ps[0].ParameterType == typeof(int) ? int.Parse(arg) : (object)arg;
		// Exceptions thrown inside the called method are logged as errors instead of ending the
		// command, so Settle still runs.
		try { m.Invoke(c, ps.Length == 0 ? null : new[] { value }); }
		catch (TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); }
	}

	public static string Show()
	{
		var s = new StringBuilder();
		// Lists each active screen except the popup, with its non-empty texts in hierarchy order
		// and newlines flattened to spaces.
		foreach (var c in screens.Where(c => c && c.gameObject.activeInHierarchy && !(c is PopupScreen)))
			s.AppendLine(c.GetType().Name + ": " + string.Join(" | ", c.GetComponentsInChildren<Text>()
				.Where(t => !string.IsNullOrEmpty(t.text)).Select(t => t.text.Replace("\n", " "))));
		var popup = PopupScreen.instance;
		// The popup is reported only while PopupState is true, with its title, text and button
		// names.
		if (popup && popup.PopupState())
			s.AppendLine("Popup: " + popup.txtTitle.text + " | " + popup.txtText.text.Replace("\n", " ") + " | buttons: "
				+ string.Join(" ", popup.GetComponentsInChildren<Button>().Select(b => "[" + b.name + "]")));
		return s.ToString();
	}
}
