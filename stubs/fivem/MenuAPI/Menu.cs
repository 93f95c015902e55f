// Stand-in for vMenu's MenuAPI (Menu, MenuItem, MenuController): only the members this project calls.
// Menus live in memory and are navigated with the key presses of the game (up, down, enter, backspace);
// the open menu, its items and the selected one are printed when they change.
using System.Collections.Generic;
using System.Linq;

namespace MenuAPI
{
    public class MenuItem
    {
        public MenuItem(string text, string description = null)
        {
            Text = text;
            Description = description;
        }

        public string Text { get; set; }
        public string Description { get; set; }
        public string Label { get; set; }
        public dynamic ItemData { get; set; }
    }

    public class Menu
    {
        public delegate void ItemSelectEvent(Menu menu, MenuItem menuItem, int itemIndex);
        public delegate void MenuClosedEvent(Menu menu);

        public event ItemSelectEvent OnItemSelect;
        public event MenuClosedEvent OnMenuClose;

        internal readonly List<MenuItem> _items = new List<MenuItem>();

        public Menu(string title, string subtitle = null)
        {
            MenuTitle = title;
            MenuSubtitle = subtitle;
        }

        public string MenuTitle { get; set; }
        public string MenuSubtitle { get; set; }
        public Menu ParentMenu { get; internal set; }
        public int CurrentIndex { get; internal set; }
        public bool Visible => MenuController._openMenu == this;

        public void AddMenuItem(MenuItem item)
        {
            _items.Add(item);
            MenuController._changed |= Visible;
        }

        public void ClearMenuItems()
        {
            _items.Clear();
            CurrentIndex = 0;
            MenuController._changed |= Visible;
        }

        public List<MenuItem> GetMenuItems()
        {
            return _items.ToList();
        }

        public void OpenMenu()
        {
            CurrentIndex = 0;
            MenuController._openMenu = this;
            MenuController._changed = true;
        }

        public void CloseMenu()
        {
            if (!Visible)
            {
                return;
            }

            MenuController._openMenu = null;
            MenuController._changed = true;
            OnMenuClose?.Invoke(this);
        }

        public void GoBack()
        {
            CloseMenu();
            ParentMenu?.OpenMenu();
        }

        internal void Move(int step)
        {
            if (_items.Count == 0)
            {
                return;
            }

            CurrentIndex = (CurrentIndex + step + _items.Count) % _items.Count;
            MenuController.PrintSelection(this);
        }

        internal void SelectCurrent()
        {
            if (CurrentIndex >= _items.Count)
            {
                return;
            }

            var item = _items[CurrentIndex];
            MenuController.Print($"menu: selected \"{item.Text}\"");
            OnItemSelect?.Invoke(this, item, CurrentIndex);
            if (Visible && MenuController._bindings.TryGetValue(item, out var child))
            {
                child.ParentMenu = this;
                child.OpenMenu();
            }
        }
    }
}
