// Stand-in for Rewired.ReInput (Rewired): players, actions (read from src/RewiredConsts), controllers and their events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rewired.Dev;

namespace Rewired
{
	/// <summary>
	/// Ready once an <see cref="InputManager"/> has woken (the "Input Manager" prefab), but players,
	/// actions and controllers answer at any time. Actions are the const ints of RewiredConsts.ActionID
	/// and RewiredConsts.Action (name = field name; [ActionIdFieldInfo] gives the category and
	/// descriptive name; a name with "Horizontal" or "Vertical" is an axis). Players come from
	/// RewiredConsts.Player, map categories from RewiredConsts.Category; every layout is 0.
	/// </summary>
	public static class ReInput
	{
		public static bool isReady { get; private set; }

		public static event Action InitializedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

		/// <summary>
		/// Players, mapping and controllers answer even while isReady is false; in Rewired these
		/// should only be used once isReady is true.
		/// </summary>
		public static PlayerHelper players { get; private set; } = new PlayerHelper();
		public static MappingHelper mapping { get; } = new MappingHelper();
		public static ControllerHelper controllers { get; private set; } = new ControllerHelper();

		internal static void Initialize()
		{
			if (isReady)
			{
				return;
			}
			isReady = true;
			InitializedEvent?.Invoke();
		}

		internal static void ShutDown()
		{
			if (!isReady)
			{
				return;
			}
			isReady = false;
		}

		internal static void MarkActive(Controller controller)
		{
			controllers.LastActive[controller.type] = controller;
			controllers.LastActiveAny = controller;
		}

		/// <summary>Stand-in (not Rewired API): a gamepad is plugged in; it joins every player and ControllerConnectedEvent is raised.</summary>
		public static Joystick StandInConnectJoystick(string name = "Gamepad")
		{
			Joystick joystick = new Joystick(name);
			controllers.JoystickList.Add(joystick);
			MarkActive(joystick);
			ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick.type));
			return joystick;
		}

		/// <summary>Stand-in (not Rewired API): a gamepad is unplugged; ControllerDisconnectedEvent is raised.</summary>
		public static void StandInDisconnectJoystick(Joystick joystick)
		{
			if (joystick == null || !controllers.JoystickList.Contains(joystick))
			{
				return;
			}
			ControllerStatusChangedEventArgs args = new ControllerStatusChangedEventArgs(joystick.type);
			controllers.JoystickList.Remove(joystick);
			if (controllers.LastActive.TryGetValue(ControllerType.Joystick, out Controller last) && last == joystick)
			{
				controllers.LastActive.Remove(ControllerType.Joystick);
			}
			if (controllers.LastActiveAny == joystick)
			{
				controllers.LastActiveAny = null;
			}
			ControllerDisconnectedEvent?.Invoke(args);
		}

		public class PlayerHelper
		{
			private Dictionary<int, Player> byId;

			private Dictionary<int, Player> ById
			{
				get
				{
					if (byId == null)
					{
						byId = new Dictionary<int, Player>();
						foreach (FieldInfo field in RewiredConstsCatalogue.ConstFields("RewiredConsts.Player"))
						{
							int id = (int)field.GetRawConstantValue();
							string descriptive = field.GetCustomAttribute<PlayerIdFieldInfoAttribute>()?.friendlyName ?? field.Name;
							if (!byId.ContainsKey(id)) byId.Add(id, new Player(id, field.Name, descriptive));
						}
						if (!byId.ContainsKey(0)) byId.Add(0, new Player(0, "Player0", "Player0"));
					}
					return byId;
				}
			}

			/// <summary>The player with that id, or null when RewiredConsts.Player has no such player.</summary>
			public Player GetPlayer(int playerId) => ById.TryGetValue(playerId, out Player player) ? player : null;
		}

		public class MappingHelper
		{
			public IEnumerable<InputAction> Actions => RewiredConstsCatalogue.Actions;

			/// <summary>
			/// Every category passes here, since InputCategory.userAssignable keeps its default of
			/// true; in Rewired that flag is set per category in the Input Manager.
			/// </summary>
			public IEnumerable<InputCategory> UserAssignableActionCategories => RewiredConstsCatalogue.Categories.Where(category => category.userAssignable);

			public InputAction GetAction(int actionId) => RewiredConstsCatalogue.Actions.FirstOrDefault(action => action.id == actionId);

			public InputAction GetAction(string actionName)
			{
				return actionName != null && RewiredConstsCatalogue.ActionIdsByName.TryGetValue(actionName, out int id) ? GetAction(id) : null;
			}

			public IEnumerable<InputAction> ActionsInCategory(int categoryId) => RewiredConstsCatalogue.Actions.Where(action => action.categoryId == categoryId);

			internal IEnumerable<int> MapCategoryIds => RewiredConstsCatalogue.MapCategories.Values.Distinct().OrderBy(id => id);

			internal int? GetMapCategoryId(string categoryName)
			{
				return categoryName != null && RewiredConstsCatalogue.MapCategories.TryGetValue(categoryName, out int id) ? id : (int?)null;
			}
		}

		public class ControllerHelper
		{
			internal readonly List<Joystick> JoystickList = new List<Joystick>();
			internal readonly List<CustomController> CustomControllerList = new List<CustomController>();
			internal readonly Dictionary<ControllerType, Controller> LastActive = new Dictionary<ControllerType, Controller>();
			internal Controller LastActiveAny;

			public Keyboard Keyboard { get; } = new Keyboard();
			public Mouse Mouse { get; } = new Mouse();
			public IList<Joystick> Joysticks => JoystickList.AsReadOnly();
			public int joystickCount => JoystickList.Count;
			public IList<CustomController> CustomControllers => CustomControllerList.AsReadOnly();
			public int customControllerCount => CustomControllerList.Count;

			public Controller GetLastActiveController() => LastActiveAny;

			public Controller GetLastActiveController(ControllerType controllerType) => LastActive.TryGetValue(controllerType, out Controller controller) ? controller : null;
		}
	}

	/// <summary>Reads the constants classes of src/RewiredConsts from the game assembly, once.</summary>
	internal static class RewiredConstsCatalogue
	{
		private static List<InputAction> actions;
		private static List<InputCategory> categories;
		private static Dictionary<string, int> actionIdsByName;
		private static Dictionary<string, int> mapCategories;

		public static List<InputAction> Actions
		{
			get
			{
				Build();
				return actions;
			}
		}

		public static List<InputCategory> Categories
		{
			get
			{
				Build();
				return categories;
			}
		}

		public static Dictionary<string, int> ActionIdsByName
		{
			get
			{
				Build();
				return actionIdsByName;
			}
		}

		public static Dictionary<string, int> MapCategories
		{
			get
			{
				Build();
				return mapCategories;
			}
		}

		public static IEnumerable<FieldInfo> ConstFields(string typeName)
		{
			Type type = UnityEngine.EngineHost.FindType(typeName);
			if (type == null) return Enumerable.Empty<FieldInfo>();
			return type.GetFields(BindingFlags.Public | BindingFlags.Static)
				.Where(field => field.IsLiteral && field.FieldType == typeof(int))
				.OrderBy(field => field.MetadataToken);
		}

		private static void Build()
		{
			if (actions != null)
			{
				return;
			}
			List<InputAction> newActions = new List<InputAction>();
			List<InputCategory> newCategories = new List<InputCategory>();
			Dictionary<string, int> names = new Dictionary<string, int>();
			foreach (FieldInfo field in ConstFields("RewiredConsts.ActionID").Concat(ConstFields("RewiredConsts.Action")))
			{
				int id = (int)field.GetRawConstantValue();
				if (!names.ContainsKey(field.Name)) names.Add(field.Name, id);
				if (newActions.Any(action => action.id == id)) continue;

				ActionIdFieldInfoAttribute info = field.GetCustomAttribute<ActionIdFieldInfoAttribute>();
				string categoryName = string.IsNullOrEmpty(info?.categoryName) ? "Default" : info.categoryName;
				string descriptiveName = string.IsNullOrEmpty(info?.friendlyName) ? field.Name : info.friendlyName;
				InputCategory category = newCategories.Find(c => c.name == categoryName);
				if (category == null)
				{
					category = new InputCategory { id = newCategories.Count, name = categoryName, descriptiveName = categoryName };
					newCategories.Add(category);
				}
				bool isAxis = descriptiveName.Contains("Horizontal") || descriptiveName.Contains("Vertical");
				newActions.Add(new InputAction
				{
					id = id,
					name = field.Name,
					descriptiveName = descriptiveName,
					positiveDescriptiveName = isAxis ? descriptiveName + " +" : descriptiveName,
					negativeDescriptiveName = isAxis ? descriptiveName + " -" : descriptiveName,
					type = isAxis ? InputActionType.Axis : InputActionType.Button,
					categoryId = category.id
				});
			}
			Dictionary<string, int> newMapCategories = new Dictionary<string, int>();
			foreach (FieldInfo field in ConstFields("RewiredConsts.Category"))
			{
				newMapCategories[field.Name] = (int)field.GetRawConstantValue();
			}
			if (newMapCategories.Count == 0) newMapCategories.Add("Default", 0);

			categories = newCategories;
			actionIdsByName = names;
			mapCategories = newMapCategories;
			actions = newActions;
		}
	}
}
