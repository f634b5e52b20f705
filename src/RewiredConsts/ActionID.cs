/*
 * Holds Rewired action IDs as integer constants, each tagged with a category and a display name
 * through Rewired's ActionIdFieldInfo attribute. A constant can be passed wherever Rewired takes
 * an action ID. The numbers follow neither the file order nor the category: they run from 0 to 43,
 * and 28, 29 and 30 are unused. A new action therefore needs a number that no constant here
 * already holds, unless it is meant as an alias.
 */
namespace RewiredConsts {
    public static class ActionID {
        /// <summary>
        /// MoveV is 1 and MoveH is 0, so the order written here decides no value; each number is
        /// set by hand.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Move Vertical")]
        public const int MoveV = 1;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Move Horizontal")]
        public const int MoveH = 0;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Look Vertical")]
        public const int LookV = 3;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Look Horizontal")]
        public const int LookH = 4;
        /// <summary>
        /// Jump takes 2, between the move pair (0, 1) and the look pair (3, 4).
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Jump")]
        public const int Jump = 2;
        /// <summary>
        /// Sprint, Focus and Crouch take 12, 13 and 14, but they are listed out of numeric order.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Sprint")]
        public const int Sprint = 12;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Crouch")]
        public const int Crouch = 14;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Interact")]
        public const int Interact = 5;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Focus")]
        public const int Focus = 13;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Pause")]
        public const int Pause = 7;
        /// <summary>
        /// Mouse look has its own pair, 11 for vertical and 10 for horizontal, separate from LookV
        /// and LookH (3 and 4).
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Look Vertical (Mouse)")]
        public const int LookVMouse = 11;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Look Horizontal (Mouse)")]
        public const int LookHMouse = 10;
        /// <summary>
        /// Equipment use jumps to 31 and 32, past the Item block that ends at 27.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Use Equipment")]
        public const int EquipmentUse = 31;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Use Equipment (Secondary)")]
        public const int EquipmentUseSecondary = 32;
        /// <summary>
        /// FreeLook and SkipCutscene hold 42 and 43, the highest IDs in the class.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Free Look")]
        public const int FreeLook = 42;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Skip Cutscene")]
        public const int SkipCutscene = 43;
        /// <summary>
        /// The Items category spans 15 to 27, plus EquipmentMenu at 33 further down.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Items", friendlyName = "Open Inventory")]
        public const int Inventory = 15;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Items", friendlyName = "Next Equipment")]
        public const int EquipNext = 16;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Items", friendlyName = "Previous Equipment")]
        public const int EquipPrev = 17;
        /// <summary>
        /// Item n has the ID 17 + n; for example, Item 4 is 21 and Item 10 is 27.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Items", friendlyName = "Item 1")]
        public const int Item1 = 18;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Items", friendlyName = "Item 2")]
        public const int Item2 = 19;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Items", friendlyName = "Item 3")]
        public const int Item3 = 20;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Items", friendlyName = "Item 4")]
        public const int Item4 = 21;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Items", friendlyName = "Item 5")]
        public const int Item5 = 22;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Items", friendlyName = "Item 6")]
        public const int Item6 = 23;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Items", friendlyName = "Item 7")]
        public const int Item7 = 24;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Items", friendlyName = "Item 8")]
        public const int Item8 = 25;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Items", friendlyName = "Item 9")]
        public const int Item9 = 26;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Items", friendlyName = "Item 10")]
        public const int Item10 = 27;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Items", friendlyName = "Select Equipment Menu")]
        public const int EquipmentMenu = 33;
        /// <summary>
        /// Console actions use 6, 8 and 9; the 7 between them belongs to Pause in the Player
        /// category.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Console", friendlyName = "Open Console")]
        public const int Console = 6;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Console", friendlyName = "Previous Console Entry")]
        public const int ConsolePrev = 8;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Console", friendlyName = "Next Console Entry")]
        public const int ConsoleNext = 9;
        /// <summary>
        /// UI Navigation actions take the unbroken block 34 to 41.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "UI Navigation", friendlyName = "UI Horizontal")]
        public const int UIHorizontal = 34;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "UI Navigation", friendlyName = "UI Vertical")]
        public const int UIVertical = 35;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "UI Navigation", friendlyName = "UI Submit")]
        public const int UISubmit = 36;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "UI Navigation", friendlyName = "UI Cancel")]
        public const int UICancel = 37;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "UI Navigation", friendlyName = "UI Next Tab")]
        public const int UINextTab = 38;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "UI Navigation", friendlyName = "UI Prev Tab")]
        public const int UIPrevTab = 39;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "UI Navigation", friendlyName = "UI Special 1")]
        public const int UISpecial1 = 40;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "UI Navigation", friendlyName = "UI Special 2")]
        public const int UISpecial2 = 41;
        /// <summary>
        /// Names the game's scripts also use for actions above. Each shares the ID of the action it
        /// names, so no new ID is made for it.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "UI Navigation", friendlyName = "Positive UI")]
        public const int PositiveUI = UISubmit;
        /// <summary>
        /// DialogueSkip equals SkipCutscene, 43, but has a different display name; both constants
        /// name action 43.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Player", friendlyName = "Dialogue Skip")]
        public const int DialogueSkip = SkipCutscene;
        /// <summary>
        /// ScrollCredits equals UIVertical, 35, so it reads that same vertical UI action.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "UI Navigation", friendlyName = "Scroll Credits")]
        public const int ScrollCredits = UIVertical;
    }
}
