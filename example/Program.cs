// The shortest host for the plugin: does the mod loader's part (load the soft dependency, add the
// plugin, call Start) and the game's part (its texts, options panel and unload), printing what a
// player would see.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using BelbeNex.Traduction;
using KizunaMod;
using Rewired;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using RoR2.UI;
using RoR2.UI.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Loader: the soft dependency is present, then the plugin is added (Awake) and started.
Console.WriteLine("Loaded: " + typeof(KizunaBook).Assembly.GetName().Name);
var loader = new GameObject("BepInEx_Manager");
var plugin = loader.AddComponent<Plugin>();
Call(plugin, "Start");

// Game text: the file's English texts become the game's English language.
var english = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(args.Length > 0 ? args[0] : "example/english.json"));
Language.english = new Language(english);
Console.WriteLine("\n== Game texts");
foreach (var token in english.Keys)
    Console.WriteLine(token + "\n  " + Language.english.GetLocalizedStringByToken(token));
var spanish = new Language(new Dictionary<string, string>
{
    ["COMMANDO_PRIMARY_DESCRIPTION"] = "Dispara rápidamente a un enemigo e inflige <style=cIsDamage>100% de daño</style>."
});
Console.WriteLine("COMMANDO_PRIMARY_DESCRIPTION (another language)\n  " + spanish.GetLocalizedStringByToken("COMMANDO_PRIMARY_DESCRIPTION"));

Console.WriteLine("\n== KizunaMod texts");
foreach (var text in english.Values)
    Console.WriteLine("Text.Now: " + new KizunaBook.Text { en = text }.Now);
if (english.TryGetValue("KIZUNA_BOND_DESCRIPTION", out var bond))
    Console.WriteLine("Pick:     " + KizunaBook.Pick(null, bond));

Console.WriteLine("\n== Options panel\n" + ModSettingsManager.Descriptions[Plugin.Guid]);
foreach (CheckBoxOption option in ModSettingsManager.Options[Plugin.Guid])
    Console.WriteLine("  [" + (option.Entry.Value ? "x" : " ") + "] " + option.Config.name + ": " + option.Config.description);
Console.WriteLine("Settings file: " + plugin.Config.ConfigFilePath);

// Title screen: a canvas covering the screen, a title near the top and three buttons, one of them
// over the bottom centre; the credit is rechecked every half second.
Console.WriteLine("\n== Title screen");
var canvas = new GameObject("MainMenu", typeof(RectTransform), typeof(Canvas), typeof(MainMenuController));
((RectTransform)canvas.transform).anchoredPosition = new Vector2(960f, 540f);
((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);
var menu = canvas.GetComponent<MainMenuController>();
menu.titleMenuScreen = menu.currentMenuScreen = Place<BaseMainMenuScreen>(canvas.transform, 960f, 540f, 1920f, 1080f);
var hostTexts = new List<TMP_Text> { Place<TextMeshProUGUI>(menu.titleMenuScreen.transform, 960f, 900f, 800f, 120f) };
hostTexts[0].text = "TITLE";
hostTexts[0].font = new TMP_FontAsset();
foreach (var (name, y) in new[] { ("Singleplayer", 600f), ("Settings", 520f), ("Quit", 50f) })
{
    var button = Place<Selectable>(menu.titleMenuScreen.transform, 960f, y, 400f, 60f);
    hostTexts.Add(Place<TextMeshProUGUI>(button.transform, 960f, y, 400f, 60f));
    hostTexts[^1].text = name;
}
MainMenuController.instance = menu;
var credit = loader.GetComponent<MenuCredit>();
TMP_Text label = null;
for (int frame = 0; frame < 2; frame++)
{
    Time.unscaledTime += 0.5f;
    Call(credit, "Update");
}
foreach (var text in canvas.transform.GetComponentsInChildren<TMP_Text>(true))
    if (!hostTexts.Contains(text)) label = text;
if (label == null || !label.gameObject.activeInHierarchy) Console.WriteLine("No credit shown");
else
{
    var corners = new Vector3[4];
    label.rectTransform.GetWorldCorners(corners);
    Console.WriteLine("Credit: " + label.text + " at x " + corners[0].x + ", y " + corners[0].y + ", " +
        (corners[2].x - corners[0].x) + "x" + (corners[2].y - corners[0].y) + " px");
}
menu.currentMenuScreen = Place<BaseMainMenuScreen>(canvas.transform, 960f, 540f, 1920f, 1080f);
Time.unscaledTime += 0.5f;
Call(credit, "Update");
Console.WriteLine("Another menu screen: credit " + (label != null && label.gameObject.activeInHierarchy ? "still shown" : "hidden"));

// Menus: an event system whose player has a mouse and a keyboard, with a menu open; Rewired
// notifies the last active controller.
Console.WriteLine("\n== Menu input");
var player = new Player();
player.controllers.hasMouse = player.controllers.hasKeyboard = true;
ReInput.controllers.Mouse = new Rewired.Mouse();
ReInput.controllers.Keyboard = new Rewired.Keyboard();
var events = new GameObject("MPEventSystem").AddComponent<MPEventSystem>();
events.player = player;
events.cursorOpenerCount = 1;
Notify("Joystick", new Controller(ControllerType.Joystick));
Notify("Keyboard, no key down", ReInput.controllers.Keyboard);
ReInput.controllers.Mouse.screenPositionDelta = new Vector2(3f, 0f);
Notify("Mouse moved 3 px", ReInput.controllers.Mouse);

// Unload: the game destroys the plugin's object; its text is the game's own again.
Console.WriteLine("\n== Unload");
UnityEngine.Object.Destroy(loader);
var (firstToken, firstText) = english.First();
Console.WriteLine(firstToken + "\n  " + Language.english.GetLocalizedStringByToken(firstToken));
Console.WriteLine("  Text.Now: " + new KizunaBook.Text { en = firstText }.Now);

void Notify(string what, Controller controller)
{
    player.controllers.lastActiveController = controller;
    Call(events, "OnLastActiveControllerChanged", player, controller);
    bool dropped = controller.type != ControllerType.Joystick && events.currentInputSource == MPEventSystem.InputSource.Gamepad;
    Console.WriteLine(what + " -> " + events.currentInputSource + (dropped ? " (notification dropped)" : ""));
}

// A box of the title screen, given by its centre and size in screen pixels.
static T Place<T>(Transform parent, float x, float y, float width, float height) where T : Component
{
    var gameObject = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(T));
    var rect = (RectTransform)gameObject.transform;
    rect.SetParent(parent, false);
    var corners = new Vector3[4];
    ((RectTransform)parent).GetWorldCorners(corners);
    rect.anchoredPosition = new Vector2(x - (corners[0].x + corners[2].x) / 2f, y - (corners[0].y + corners[2].y) / 2f);
    rect.sizeDelta = new Vector2(width, height);
    return gameObject.GetComponent<T>();
}

// Unity's frame loop calls a behaviour's private methods by name.
static object Call(object target, string method, params object[] arguments)
{
    return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, arguments);
}
