/*
 * Plays Unity's part at run time: it loads the game's scenes (MainMenu, the start, Lobby and
 * Battle), built by SceneBuilder from their root controllers, runs the frame loop and carries out
 * a person's commands, one a line:
 *   click Type.Method [args]   invokes a public method on the active instance of that component
 *                              (Type[N]: the N-th active instance, 0-based, in hierarchy order;
 *                              Type/Other[N]: the N-th Other under it), or invokes a UnityEvent
 *                              field of it (Button[N].onClick presses that button)
 *   text Type | text Type[N]   prints the text of every TMP_Text under that component and the
 *                              sprite of every Image that shows one
 *   press PATH                 presses the button at that path of the scene, as a person's tap
 *                              would (PATH: a root object's name, then child names, / between)
 *   wait SECONDS | frames N    advances the clock
 *   scene NAME                 loads a scene
 *   pointer X Y down|up        moves the mouse to world point (X, Y) and presses or releases it
 *   board                      prints the battle board's landed gems, top row first
 *   quit
 * After each command it runs frames until no coroutine, Start call or scene load is waiting.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    public sealed class Host
    {
        /// <summary>The length of one frame, in seconds.</summary>
        public const float FrameSeconds = 1f / 30f;

        /// <summary>The most frames one command runs while work is waiting.</summary>
        public const int SettleFrames = 600;

        private readonly TextWriter output;

        public Host(TextWriter output)
        {
            this.output = output;
            RegisterScene("MainMenu", "LoginController", "TransitionHelper");
            RegisterScene("Lobby", "AxieLobbyController", "AxieSettingController", "ObtainedController", "StarterAxieController",
                "SpeedController", "ResourceHelper", "TransitionHelper", "TipsController", "PanelController", "LeaderboardSelectController",
                "EditTeamController", "TeamSelectController", "AxieEquipmentController", "MetaSelectController", "PrimalCoreSelectController",
                "LandScoutIndexPopupController", "LandDropIndexPopupController", "MarketplaceModeSelectController",
                "SpiritMorphController", "SpiritTempleController", "TransfusionController", "InventoryController", "LabResearchController",
                "AxieStageSelectController", "BossRaidController");
            RegisterScene("Battle", "AxieBattleController", "TransitionHelper");
        }

        /// <summary>Registers a scene of that name, built from the game's controllers of the given type names.</summary>
        public void RegisterScene(string sceneName, params string[] rootTypeNames)
        {
            Type[] rootTypes = rootTypeNames.Select(SceneBuilder.FindType).ToArray();
            if (rootTypes.All(t => t != null))
                SceneManager.RegisterSceneBuilder(sceneName, () => SceneBuilder.Build(rootTypes));
        }

        /// <summary>Carries out one command; false once the command is quit.</summary>
        public bool Execute(string line)
        {
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            try
            {
                switch (words[0])
                {
                    case "quit":
                        return false;
                    case "scene":
                        SceneManager.LoadScene(words[1]);
                        break;
                    case "wait":
                        RunFrames(Mathf.RoundToInt(float.Parse(words[1], CultureInfo.InvariantCulture) / FrameSeconds));
                        break;
                    case "frames":
                        RunFrames(int.Parse(words[1], CultureInfo.InvariantCulture));
                        break;
                    case "click":
                        Click(words[1], words.Skip(2).ToArray());
                        break;
                    case "text":
                        PrintTexts(FindComponent(words[1]));
                        break;
                    case "press":
                        Press(words[1]);
                        break;
                    case "pointer":
                        if (words[3] != "down" && words[3] != "up")
                            throw new HostException("pointer needs X Y down|up");
                        Input.SetMouse(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), words[3] == "down");
                        RunFrames(1);
                        break;
                    case "board":
                        PrintBoard();
                        break;
                    default:
                        output.WriteLine("unknown command: " + words[0]);
                        break;
                }
            }
            catch (Exception exception) when (exception is HostException || exception is FormatException || exception is IndexOutOfRangeException)
            {
                output.WriteLine("error: " + exception.Message);
            }
            Settle();
            return true;
        }

        /// <summary>Runs frames until no work is waiting, at most SettleFrames of them.</summary>
        public void Settle()
        {
            for (int i = 0; i < SettleFrames && PlayerLoop.HasPendingWork; i++)
                PlayerLoop.RunFrame(FrameSeconds);
        }

        private static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
                PlayerLoop.RunFrame(FrameSeconds);
        }

        private void Click(string target, string[] arguments)
        {
            int dot = target.LastIndexOf('.');
            if (dot < 0)
                throw new HostException("click needs Type.Method");
            Component component = FindComponent(target.Substring(0, dot));
            string methodName = target.Substring(dot + 1);
            object receiver = component;
            MethodInfo method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == arguments.Length);
            if (method == null && arguments.Length == 0 && component.GetType().GetField(methodName)?.GetValue(component) is UnityEvent unityEvent)
            {
                receiver = unityEvent;
                method = typeof(UnityEvent).GetMethod("Invoke");
            }
            if (method == null)
                throw new HostException("no public method " + target + " with " + arguments.Length + " arguments");
            object[] values = method.GetParameters().Select((p, i) => Convert.ChangeType(arguments[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            try
            {
                object result = method.Invoke(receiver, values);
                if (result is System.Collections.IEnumerator routine)
                    ((MonoBehaviour)component).StartCoroutine(routine);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException);
            }
        }

        private static void Press(string path)
        {
            int slash = path.IndexOf('/');
            GameObject root = PlayerLoop.Roots.FirstOrDefault(r => r.activeInHierarchy && r.name == (slash < 0 ? path : path.Substring(0, slash)));
            Transform found = root == null ? null : slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
            Button button = found != null && found.gameObject.activeInHierarchy ? found.GetComponent<Button>() : null;
            if (button == null || !button.interactable)
                throw new HostException("no active button to press at " + path);
            try
            {
                button.onClick.Invoke();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        private void PrintTexts(Component component)
        {
            foreach (Component part in component.GetComponentsInChildren<Component>().Where(c => c is TMP_Text || (c is Image image && image.sprite != null)))
                output.WriteLine(PathOf(part.transform, component.transform) + ": " + (part is TMP_Text text ? text.text : "[sprite " + ((Image)part).sprite.name + "]"));
        }

        /// <summary>
        /// The landed gems by cell, top row first, one letter a gem: Moon, Star, sUn, Power, Rainbow;
        /// "." for a cell with no landed gem.
        /// </summary>
        private void PrintBoard()
        {
            BoardState board = UnityEngine.Object.FindObjectOfType<BoardState>() ?? throw new HostException("no active BoardState");
            char[,] cells = new char[board.xCount, board.yCount];
            for (int x = 0; x < board.xCount; x++)
                for (int y = 0; y < board.yCount; y++)
                    cells[x, y] = '.';
            foreach (GemState gem in board.gems ?? new System.Collections.Generic.List<GemState>())
            {
                AxieGemObject cell = gem != null && gem.isFloored ? gem.gemObject : null;
                if (cell != null && cell.xPos >= 0 && cell.xPos < board.xCount && cell.yPos >= 0 && cell.yPos < board.yCount)
                    cells[cell.xPos, cell.yPos] = "PMSUR"[(int)cell.gemType];
            }
            for (int y = board.yCount - 1; y >= 0; y--)
                output.WriteLine(new string(Enumerable.Range(0, board.xCount).Select(x => cells[x, y]).ToArray()));
        }

        private static string PathOf(Transform transform, Transform top)
        {
            return transform == top || transform.parent == null ? transform.gameObject.name : PathOf(transform.parent, top) + "/" + transform.gameObject.name;
        }

        private static Component FindComponent(string target)
        {
            Component component = null;
            foreach (string part in target.Split('/'))
            {
                int bracket = part.IndexOf('[');
                string typeName = bracket < 0 ? part : part.Substring(0, bracket);
                int index = bracket < 0 ? 0 : int.Parse(part.Substring(bracket + 1).TrimEnd(']'), CultureInfo.InvariantCulture);
                Type type = SceneBuilder.FindType(typeName) ?? typeof(Button).Assembly.GetType("UnityEngine.UI." + typeName) ?? throw new HostException("no type " + typeName);
                GameObject[] roots = component == null ? PlayerLoop.Roots.ToArray() : new[] { component.gameObject };
                component = roots.SelectMany(r => r.GetComponentsInChildren<Component>())
                    .Where(c => type.IsInstanceOfType(c)).ElementAtOrDefault(index) ?? throw new HostException("no active " + target);
            }
            return component;
        }

        private sealed class HostException : Exception
        {
            public HostException(string message) : base(message)
            {
            }
        }
    }
}
