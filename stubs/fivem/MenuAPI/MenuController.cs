// Stand-in for vMenu's MenuAPI MenuController: opens, binds and closes the in-memory menus and reads the navigation keys each frame.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CitizenFX.Core;
using CitizenFX.Core.Native;

namespace MenuAPI
{
    public class MenuController : BaseScript
    {
        public enum MenuAlignmentOption
        {
            Left,
            Right
        }

        // GTA V control ids of the keyboard's arrows, enter and backspace
        internal const int Up = 172, Down = 173, Select = 176, Back = 177;

        internal static readonly List<Menu> _menus = new List<Menu>();
        internal static readonly Dictionary<MenuItem, Menu> _bindings = new Dictionary<MenuItem, Menu>();
        internal static Menu _openMenu;
        internal static bool _changed;

        public static MenuAlignmentOption MenuAlignment { get; set; }
        public static Control MenuToggleKey { get; set; }
        public static bool EnableMenuToggleKeyOnController { get; set; }

        public static void AddMenu(Menu menu)
        {
            if (!_menus.Contains(menu))
            {
                _menus.Add(menu);
            }
        }

        public static void BindMenuItem(Menu parentMenu, Menu childMenu, MenuItem menuItem)
        {
            AddMenu(childMenu);
            childMenu.ParentMenu = parentMenu;
            _bindings[menuItem] = childMenu;
        }

        public static void CloseAllMenus()
        {
            _openMenu?.CloseMenu();
        }

        /// <summary>
        /// This tick reads only the four navigation keys and writes the open menu as text to the
        /// debug output, where MenuAPI draws it on screen; MenuToggleKey and MenuAlignment are not
        /// read here.
        /// </summary>
        [Tick]
        internal async Task MenuTick()
        {
            var menu = _openMenu;
            if (menu != null)
            {
                if (API.IsControlJustPressed(0, Up)) menu.Move(-1);
                else if (API.IsControlJustPressed(0, Down)) menu.Move(1);
                else if (API.IsControlJustPressed(0, Select)) menu.SelectCurrent();
                else if (API.IsControlJustPressed(0, Back)) menu.GoBack();
            }

            if (_changed)
            {
                _changed = false;
                if (_openMenu == null)
                {
                    Print("menu: closed");
                }
                else
                {
                    var items = _openMenu._items.Select(i => $"\"{i.Text}\"" + (i.Label == null ? "" : $" [{i.Label}]"));
                    Print($"menu: \"{_openMenu.MenuTitle}\" ({_openMenu.MenuSubtitle}): {string.Join(" | ", items)}");
                    PrintSelection(_openMenu);
                }
            }
        }

        internal static void PrintSelection(Menu menu)
        {
            if (menu.CurrentIndex < menu._items.Count)
            {
                var item = menu._items[menu.CurrentIndex];
                Print($"menu: > {menu.CurrentIndex + 1}. \"{item.Text}\" - {item.Description}");
            }
        }

        internal static void Print(string text)
        {
            Debug.WriteLine(text);
        }
    }
}
