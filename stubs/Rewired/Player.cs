// Stand-in for Rewired.Player (Rewired): a player whose actions the host sets (SetButton/SetAxis) and the game reads; its controllers and maps keep what is set.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public class Player
	{
		private readonly Dictionary<int, InputValue> actions = new Dictionary<int, InputValue>();

		internal Player(int id, string name, string descriptiveName)
		{
			this.id = id;
			this.name = name;
			this.descriptiveName = descriptiveName;
			controllers = new ControllerHelper(this);
		}

		public int id { get; }
		public string name { get; }
		public string descriptiveName { get; }
		public bool isPlaying { get; set; } = true;
		public ControllerHelper controllers { get; }

		private InputValue Action(int actionId)
		{
			if (!actions.TryGetValue(actionId, out InputValue value))
			{
				value = new InputValue();
				actions.Add(actionId, value);
			}
			return value;
		}

		private InputValue Action(string actionName)
		{
			InputAction action = ReInput.mapping.GetAction(actionName);
			return action == null ? null : Action(action.id);
		}

		/// <summary>Stand-in (not Rewired API): the host presses (value 1) or releases (0) an action; seen from the next frame.</summary>
		public void SetButton(int actionId, bool pressed) => SetAxis(actionId, pressed ? 1f : 0f);

		/// <summary>Stand-in (not Rewired API): the host sets an action's value (-1..1); seen from the next frame.</summary>
		public void SetAxis(int actionId, float value) => Action(actionId).Set(value);

		private bool Read(InputValue value, System.Func<InputValue, bool> read) => isPlaying && value != null && read(value);

		private float ReadAxis(InputValue value) => isPlaying && value != null ? value.Value : 0f;

		public bool GetButton(int actionId) => Read(Action(actionId), v => v.Held(false));
		public bool GetButton(string actionName) => Read(Action(actionName), v => v.Held(false));
		public bool GetButtonDown(int actionId) => Read(Action(actionId), v => v.Down(false));
		public bool GetButtonDown(string actionName) => Read(Action(actionName), v => v.Down(false));
		public bool GetButtonUp(int actionId) => Read(Action(actionId), v => v.Up(false));
		public bool GetButtonRepeating(int actionId) => Read(Action(actionId), v => v.Repeating(false));
		public bool GetButtonRepeating(string actionName) => Read(Action(actionName), v => v.Repeating(false));
		public bool GetNegativeButtonDown(int actionId) => Read(Action(actionId), v => v.Down(true));
		public bool GetNegativeButtonRepeating(int actionId) => Read(Action(actionId), v => v.Repeating(true));
		public bool GetNegativeButtonRepeating(string actionName) => Read(Action(actionName), v => v.Repeating(true));
		public float GetAxis(int actionId) => ReadAxis(Action(actionId));
		public float GetAxis(string actionName) => ReadAxis(Action(actionName));
		public Vector2 GetAxis2D(int xAxisActionId, int yAxisActionId) => new Vector2(GetAxis(xAxisActionId), GetAxis(yAxisActionId));
		public Vector2 GetAxis2D(string xAxisActionName, string yAxisActionName) => new Vector2(GetAxis(xAxisActionName), GetAxis(yAxisActionName));
		public bool GetAnyButton() => isPlaying && actions.Values.Any(v => v.Held(false));
		public bool GetAnyButtonDown() => isPlaying && actions.Values.Any(v => v.Down(false));

		/// <summary>Stops the motors of this player's joysticks.</summary>
		public void StopVibration()
		{
			foreach (Joystick joystick in controllers.Joysticks)
			{
				joystick.StopVibration();
			}
		}

		/// <summary>The controllers a player holds: the keyboard, the mouse and every connected joystick and custom controller.</summary>
		public class ControllerHelper
		{
			/// <summary>
			/// The player argument is ignored, so every player's helper sees the same keyboard,
			/// mouse and joysticks; only the maps below are kept per player.
			/// </summary>
			internal ControllerHelper(Player player)
			{
				maps = new MapHelper();
			}

			public MapHelper maps { get; }
			public Keyboard Keyboard => ReInput.controllers.Keyboard;
			public Mouse Mouse => ReInput.controllers.Mouse;
			/// <summary>
			/// Fixed true, as is hasMouse; in Rewired these tell whether the keyboard or the mouse
			/// is assigned to this player.
			/// </summary>
			public bool hasKeyboard => true;
			public bool hasMouse => true;
			/// <summary>
			/// Every connected joystick, whichever player holds it; in Rewired this lists only the
			/// joysticks assigned to this player.
			/// </summary>
			public IList<Joystick> Joysticks => ReInput.controllers.Joysticks;
			public int joystickCount => ReInput.controllers.joystickCount;

			/// <summary>
			/// The last active controller of all; in Rewired it is the last active one among this
			/// player's controllers.
			/// </summary>
			public Controller GetLastActiveController() => ReInput.controllers.GetLastActiveController();

			/// <summary>The last controller of that type to give input (or to connect); null if none.</summary>
			public Controller GetLastActiveController(ControllerType controllerType) => ReInput.controllers.GetLastActiveController(controllerType);

			internal static IEnumerable<Controller> All(ControllerType type)
			{
				switch (type)
				{
					case ControllerType.Keyboard:
						return new Controller[] { ReInput.controllers.Keyboard };
					case ControllerType.Mouse:
						return new Controller[] { ReInput.controllers.Mouse };
					case ControllerType.Joystick:
						return ReInput.controllers.Joysticks.ToArray();
					default:
						return ReInput.controllers.CustomControllers.ToArray();
				}
			}

			/// <summary>The player's maps, per controller: one per map category (RewiredConsts.Category), layout 0.</summary>
			public class MapHelper
			{
				private readonly Dictionary<Controller, List<ControllerMap>> maps = new Dictionary<Controller, List<ControllerMap>>();

				private List<ControllerMap> MapsOf(Controller controller)
				{
					if (!maps.TryGetValue(controller, out List<ControllerMap> list))
					{
						list = DefaultMaps(controller);
						maps.Add(controller, list);
					}
					return list;
				}

				/// <summary>
				/// Each map category gets an empty, enabled map at layout 0; Rewired instead loads
				/// the player's default maps, with their bindings, from the data set up in its
				/// Input Manager.
				/// </summary>
				private static List<ControllerMap> DefaultMaps(Controller controller)
				{
					return ReInput.mapping.MapCategoryIds.Select(categoryId => new ControllerMap(controller, categoryId, 0)).ToList();
				}

				private static IEnumerable<Controller> Controllers(ControllerType type)
				{
					return All(type);
				}

				public ControllerMap GetMap(Controller controller, int categoryId, int layoutId)
				{
					if (controller == null)
					{
						return null;
					}
					return MapsOf(controller).Find(map => map.categoryId == categoryId && map.layoutId == layoutId);
				}

				public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType)
				{
					return Controllers(controllerType).SelectMany(MapsOf).ToArray();
				}

				public IEnumerable<ControllerMap> GetAllMaps()
				{
					return new[] { ControllerType.Keyboard, ControllerType.Mouse, ControllerType.Joystick, ControllerType.Custom }.SelectMany(GetAllMaps).ToArray();
				}

				/// <summary>Puts the maps of every controller of that type back to their defaults (no bindings, enabled).</summary>
				public void LoadDefaultMaps(ControllerType controllerType)
				{
					foreach (Controller controller in Controllers(controllerType))
					{
						maps[controller] = DefaultMaps(controller);
					}
				}

				public void SetMapsEnabled(bool state, string categoryName)
				{
					int? categoryId = ReInput.mapping.GetMapCategoryId(categoryName);
					if (categoryId == null)
					{
						return;
					}
					foreach (ControllerMap map in GetAllMaps())
					{
						if (map.categoryId == categoryId.Value)
						{
							map.enabled = state;
						}
					}
				}
			}
		}
	}
}
