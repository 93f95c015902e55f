/*
 * Builds the property menus a player sees at an address, using MenuAPI. A main menu's items are
 * bound to submenus for entering owned properties, entering or selling them, buying available ones
 * and knocking on residents' doors. Each submenu is built and registered with MenuController up
 * front, and MenuController.BindMenuItem opens it when its parent item is selected. Selection
 * handlers pass work to the Main script (EnterProperty, PreviewProperty, LoadCharacterProperties,
 * TriggerServerCallback) or raise client and server events. Purchase and sell wait on
 * ShowConfirmMenu, which polls until the player answers, and the static _isAnyMenuOpen flag is
 * updated whenever code here opens or closes menus.
 */
using CitizenFX.Core;
using CitizenFX.Core.UI;
using MenuAPI;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Client;
using Solvario.Fivem.Core.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Solvario.Fivem.Framework.Properties.Client.Menus;

/// <summary>
/// Static factory for the property menus; nothing here is instantiated, and the only state kept
/// between calls is the _isAnyMenuOpen flag.
/// </summary>
public static class PropertiesMenu
{
    /// <summary>
    /// Set to true only when ShowConfirmMenu opens its dialog, and cleared next to each
    /// CloseAllMenus or CloseMenu call in these handlers. Being static, one value is shared by
    /// every menu built here.
    /// </summary>
    public static bool _isAnyMenuOpen = false;
    
    /// <summary>
    /// Returns null without building anything when the address or character is null. ownedAtAddress
    /// drives the owner section, and propertiesAtAddress minus those owned entries drives the buy
    /// section. The menu is registered with MenuController but not opened here.
    /// </summary>
    public static Menu? CreateMainMenu(List<CharacterProperty> allCharacterProperties,
                                       List<CharacterProperty> ownedAtAddress,
                                       List<Property> propertiesAtAddress,
                                       PropertyAddress currentAddress,
                                       Character currentCharacter,
                                       Main mainScript)
    {
        if (currentAddress == null || currentCharacter == null) return null;
        
        // These are MenuController-wide settings, so they apply to every MenuAPI menu and not only
        // to this one. They are set again each time a main menu is built.
        MenuController.MenuAlignment = MenuController.MenuAlignmentOption.Right;
        MenuController.MenuToggleKey = (Control)(-1);
        MenuController.EnableMenuToggleKeyOnController = false;
        
        string description = currentAddress.AddressDescription ?? "Unkown";
        Menu menu = new Menu(description, "Property Management");
        
        // owner options
        if (ownedAtAddress?.Count > 0)
        {
            // With exactly one owned property, a single item carries the CharacterProperty in
            // ItemData, and the OnItemSelect handler below enters it directly. With two or more,
            // the item opens a submenu so the player can choose.
            if (ownedAtAddress.Count == 1)
            {
                CharacterProperty property = ownedAtAddress.First();
                MenuItem enterItem = new MenuItem("Enter Your Property", property.Property.PropertyName ?? "Property")
                {
                    ItemData = property
                };
                
                menu.AddMenuItem(enterItem);
            }
            else
            {
                MenuItem ownedPropertiesMenuItem = new MenuItem("Your Properties", "Select which property to enter")
                {
                    Label = "→→→"
                };
                menu.AddMenuItem(ownedPropertiesMenuItem);
                
                // just create the menu here, do not open, if enter then exit, then enter again, it will take us back to owned
                // properties menu we have only visited, which is confusing
                Menu ownedPropertiesMenu = CreateOwnedPropertiesMenu(ownedAtAddress, currentAddress, mainScript);
                
                if (ownedPropertiesMenuItem != null)
                {
                    MenuController.BindMenuItem(menu, ownedPropertiesMenu, ownedPropertiesMenuItem);
                }
            }
            
            // Added for any positive owned count, whichever branch ran above, so owners always get
            // the manage entry.
            MenuItem managePropertiesItem = new MenuItem("Owned Properties", "Manage your owned properties")
            {
                Label = "→→→"
            };
            menu.AddMenuItem(managePropertiesItem);

            Menu managePropertiesMenu = CreateManagePropertiesMenu(ownedAtAddress, mainScript);
            
            if (managePropertiesMenu != null)
            {
                MenuController.BindMenuItem(menu, managePropertiesMenu, managePropertiesItem);
            }
        }
        
        // available properties
        List<Property> availableProperties = propertiesAtAddress.Where(p => !ownedAtAddress.Any(x => x.PropertyId == p.PropertyId)).ToList();
        // Keeps the properties whose PropertyId matches no owned entry. For example, properties 1,
        // 2 and 3 with property 2 owned leave 1 and 3 for sale. If nothing is left, the buy entry
        // is left out.
        if (availableProperties.Any())
        {
            MenuItem availablePropertiesItem = new MenuItem("Available Properties", "View properties for sale")
            {
                Label = "→→→"
            };
            menu.AddMenuItem(availablePropertiesItem);

            // just create the menu here, we don't want to open it as the bind will open it when selected
            Menu buyPropertiesMenu = CreateBuyPropertiesMenu(availableProperties, currentCharacter, mainScript);
            
            if (buyPropertiesMenu != null)
            {
                MenuController.BindMenuItem(menu, buyPropertiesMenu, availablePropertiesItem);
            }
        }
        
        // visit properties menu
        MenuItem visitMenuItem = new MenuItem("Visit Property", "Knock on a residents door")
        {
            Label = "→→→"
        };
        // The visit entry is added whether or not the player owns anything here.
        menu.AddMenuItem(visitMenuItem);
        
        // Building this menu sends the server request for residents right away, so the list can
        // load while the main menu is shown.
        Menu visitPropertiesMenu = CreateVisitPropertiesMenu(currentAddress, mainScript);
        
        if (visitPropertiesMenu != null)
        {
            MenuController.BindMenuItem(menu, visitPropertiesMenu, visitMenuItem);
        }

        // close menu
        MenuItem closeItem = new MenuItem("~r~Close Menu~s~", "Close the menu");
        menu.AddMenuItem(closeItem);
        
        // Items bound to submenus carry no ItemData, so they reach neither branch, and MenuAPI's
        // binding opens their submenu. Only the single "Enter Your Property" item carries a
        // CharacterProperty at this level.
        menu.OnItemSelect += (menu, item, idx) =>
        {
            if (item == closeItem)
            {
                MenuController.CloseAllMenus();
                _isAnyMenuOpen = false;
                return;
            }
            
            if (item.ItemData is CharacterProperty characterProperty)
            {
                MenuController.CloseAllMenus();
                _isAnyMenuOpen = false;
                mainScript.EnterProperty(characterProperty);
            }
        };
        
        MenuController.AddMenu(menu);

        return menu;
    }

    /// <summary>
    /// Returns at once with a placeholder "Loading" item and a back item. The server callback later
    /// replaces these items through UpdateVisitMenu, with address.AddressId sent as the argument.
    /// </summary>
    public static Menu? CreateVisitPropertiesMenu(PropertyAddress address, Main mainScript)
    {
        if (address == null) return null;
        
        Menu visitMenu = new Menu("Visit Property", "~y~Knock on a residents door~s~");
        
        MenuItem loadingItem = new MenuItem("~o~Loading residents...~s~", "Please wait");
        visitMenu.AddMenuItem(loadingItem);
        
        MenuItem backItem = new MenuItem("~o~Go Back~s~", "Return to the main menu");
        visitMenu.AddMenuItem(backItem);
        
        visitMenu.OnItemSelect += (menu, item, idx) =>
        {
            if (item == backItem) menu.GoBack();
        };
        
        MenuController.AddMenu(visitMenu);

        // The reply is a JSON list of ownerships. A null or empty string becomes an empty list and
        // shows "No Residents Online". A parse failure shows an error and also falls back to the
        // empty list, so the loading placeholder does not remain.
        mainScript.TriggerServerCallback("PD:Server:Framework:Properties:GetOwnerhipsAtAddress", (string ownersJson) =>
        {
            try
            {
                List<CharacterProperty> owners = new List<CharacterProperty>();
                if (!string.IsNullOrEmpty(ownersJson))
                {
                    owners = Json.Parse<List<CharacterProperty>>(ownersJson);
                }

                UpdateVisitMenu(owners, visitMenu, mainScript);
            } 
            catch 
            {
                Screen.ShowNotification("~r~Error loading residents~s~", true);
                UpdateVisitMenu(new List<CharacterProperty>(), visitMenu, mainScript);
            }
        }, address.AddressId);
        
        return visitMenu;
    }

    public static void UpdateVisitMenu(List<CharacterProperty> owners, Menu visitMenu, Main mainScript)
    {
        // The title check means only a menu built by CreateVisitPropertiesMenu is rebuilt.
        // ClearMenuItems also removes the placeholder back item, so the handler attached at
        // creation no longer matches anything, and a new back item and handler are added below.
        if (visitMenu == null || visitMenu.MenuTitle != "Visit Property") return;
        
        visitMenu.ClearMenuItems();
        
        if (owners == null || !owners.Any())
        {
            MenuItem noOwnersItem = new MenuItem("~o~No Residents Online~s~", "No one is home right now :(");
            visitMenu.AddMenuItem(noOwnersItem);
        }
        else
        {
            foreach (CharacterProperty owner in owners)
            {
                string propertyName = owner.Property.PropertyName ?? "Unknown Property";
                // A null Character yields a single space. Otherwise the first and last name are
                // joined with a space.
                string ownerName = owner.Character?.FirstName + " " + owner.Character?.LastName;
                
                MenuItem ownerItem = new MenuItem(ownerName, $"Knock at {propertyName}")
                {
                    ItemData = owner
                };
                visitMenu.AddMenuItem(ownerItem);
            }
        }
        
        MenuItem backItem = new MenuItem("~o~Go Back~s~", "Return to the main menu");
        visitMenu.AddMenuItem(backItem);
        
        // Owner items carry their CharacterProperty and start a knock. The "No Residents Online"
        // item has no ItemData, so selecting it does nothing.
        visitMenu.OnItemSelect += async (menu, item, idx) =>
        {
            if (item == backItem)
            {
                menu.GoBack();
            } 
            else if (item.ItemData is CharacterProperty owner)
            {
                await KnockOnDoor(owner, mainScript);
            }
        };
    }

    /// <summary>
    /// Returns null if the list or character is null. Null entries are skipped. Each property item
    /// shows its price with N0 formatting (250000 shows as $250,000 under a comma-grouping culture)
    /// and is bound to an options submenu that is built eagerly here.
    /// </summary>
    public static Menu? CreateBuyPropertiesMenu(List<Property> availableProperties, Character character, Main mainScript)
    {
        if (availableProperties == null || character == null) return null;
        
        Menu availablePropertiesMenu = new Menu("Available Properties", "~b~Properties for Sale~s~");

        foreach (Property property in availableProperties.Where(p => p != null))
        {
            string description = property.PropertyName ?? "Unknown";
            string type = property.PropertyType.PropertyTypeName ?? "Unknown";
            
            MenuItem menuItem = new MenuItem(description, type)
            {
                ItemData = property,
                Label = $"${property.PropertyPrice:N0}   →→→"
            };
            availablePropertiesMenu.AddMenuItem(menuItem);
            
            Menu propertyOptionsMenu = CreatePropertyOptionsMenu(property, character, mainScript);
            
            if (propertyOptionsMenu != null)
            {
                MenuController.BindMenuItem(availablePropertiesMenu, propertyOptionsMenu, menuItem);
            }
        }

        // back button
        MenuItem backItem = new MenuItem("~o~Go Back~s~", "Return to the main menu");
        availablePropertiesMenu.AddMenuItem(backItem);
        
        availablePropertiesMenu.OnItemSelect += async (menu, item, idx) =>
        {
            if (item == backItem) menu.GoBack();
        };
        
        MenuController.AddMenu(availablePropertiesMenu);
        
        return availablePropertiesMenu;
    }
    
    /// <summary>
    /// Preview closes all menus and hands the property to Main.PreviewProperty. Purchase awaits
    /// PurchaseProperty, which runs its own funds check and confirm dialog, and uses the captured
    /// character as the buyer.
    /// </summary>
    internal static Menu? CreatePropertyOptionsMenu(Property property, Character character, Main mainScript)
    {
        if (property == null) return null;
        
        string description = property.PropertyName ?? "Unknown";
        Menu propertyMenu = new Menu(description, $"~b~${property.PropertyPrice:N0}~s~");
        
        // preview
        MenuItem previewItem = new MenuItem("~y~Preview Property~s~", "Take a look inside before buying");
        propertyMenu.AddMenuItem(previewItem);
        
        // purchase
        MenuItem purchaseItem = new MenuItem("~g~Purchase Property~s~", $"Buy for ${property.PropertyPrice:N0}");
        propertyMenu.AddMenuItem(purchaseItem);
        
        // back
        MenuItem backItem = new MenuItem("~o~Go Back~s~", "Return to the previous menu");
        propertyMenu.AddMenuItem(backItem);
        
        propertyMenu.OnItemSelect += async (menu, item, idx) =>
        {
            if (item == previewItem)
            {
                MenuController.CloseAllMenus();
                _isAnyMenuOpen = false;
                mainScript.PreviewProperty(property);
            }
            else if (item == purchaseItem)
            {
                await PurchaseProperty(property, character, mainScript);
            }
            else if (item == backItem)
            {
                menu.GoBack();
            }
        };
        
        MenuController.AddMenu(propertyMenu);
        
        return propertyMenu;
    }

    /// <summary>
    /// Entries whose Property is null are skipped. Selecting an entry takes the same path as the
    /// single enter item in CreateMainMenu: close all menus, clear the flag, then call
    /// Main.EnterProperty.
    /// </summary>
    public static Menu? CreateOwnedPropertiesMenu(List<CharacterProperty> ownedProperties, PropertyAddress address, Main mainScript)
    {
        if (address == null || ownedProperties == null) return null;
        
        string titleDescription = address.AddressDescription ?? "Unknown";
        Menu ownedPropertiesMenu = new Menu(titleDescription, "~g~Your Properties~s~");

        var validProperties = ownedProperties
            .Where(c => c.Property != null)
            .ToList();
            
        foreach (var characterProperty in validProperties)
        {
            Property property = characterProperty.Property;
            string itemDescription = property.PropertyName ?? "Unknown";
            string type = property.PropertyType.PropertyTypeName ?? "Unknown";
            
            // The label shows the price without an arrow because selecting this item enters the
            // property instead of opening a submenu.
            MenuItem menuItem = new MenuItem(itemDescription, type)
            {
                ItemData = characterProperty,
                Label = $"${characterProperty.Property.PropertyPrice:N0}"
            };
            
            ownedPropertiesMenu.AddMenuItem(menuItem);
        }
        
        // back button
        MenuItem backItem = new MenuItem("~o~Go Back~s~", "Go back to the previous menu");
        ownedPropertiesMenu.AddMenuItem(backItem);
        
        ownedPropertiesMenu.OnItemSelect += (menu, item, idx) =>
        {
            if (item == backItem)
            {
                menu.GoBack();
                return;
            }
            
            if (item.ItemData is CharacterProperty property)
            {
                MenuController.CloseAllMenus();
                _isAnyMenuOpen = false;
                mainScript.EnterProperty(property);
            }
        };
        
        MenuController.AddMenu(ownedPropertiesMenu);

        return ownedPropertiesMenu;
    }

    /// <summary>
    /// Null entries and entries without a Property are skipped. Each remaining property gets an
    /// item bound to its own actions submenu, built eagerly. The only handler here is for the back
    /// item.
    /// </summary>
    public static Menu? CreateManagePropertiesMenu(List<CharacterProperty> ownedProperties, Main mainScript)
    {
        if (ownedProperties == null) return null;
        
        Menu managePropertiesMenu = new Menu("Manage Properties", "~y~Manage Properties~s~");
        
        var validProperties = ownedProperties
            .Where(p => p?.Property != null)
            .ToList();
            
        foreach (CharacterProperty characterProperty in validProperties)
        {
            Property property = characterProperty.Property;
            string itemDescription = property.PropertyName ?? "Unknown";
            
            MenuItem propertyItem = new MenuItem(itemDescription, "Select to manage")
            {
                ItemData = characterProperty,
                Label = "→→→"
            };

            managePropertiesMenu.AddMenuItem(propertyItem);
            
            Menu propertyActionsMenu = CreatePropertyActionsMenu(characterProperty, mainScript);
            
            if (propertyActionsMenu != null)
            {
                MenuController.BindMenuItem(managePropertiesMenu, propertyActionsMenu, propertyItem);
            }
        }
        
        // back button
        MenuItem backItem = new MenuItem("~o~Go Back~s~", "Go back to the previous menu");
        managePropertiesMenu.AddMenuItem(backItem);
        
        managePropertiesMenu.OnItemSelect += (menu, item, index) =>
        {
            if (item == backItem)
            {
                menu.GoBack();
            }
        };
        
        MenuController.AddMenu(managePropertiesMenu);
        
        return managePropertiesMenu;
    }

    /// <summary>
    /// Returns null when Property is null, so the manage item for that entry opens no submenu.
    /// </summary>
    public static Menu? CreatePropertyActionsMenu(CharacterProperty characterProperty, Main mainScript)
    {
        if (characterProperty.Property == null) return null;
        
        string title = characterProperty.Property.PropertyName ?? "Unknown";
        Menu propertyMenu = new Menu(title, "~y~Property Actions~s~");
        
        // enter
        MenuItem enterItem = new MenuItem("Enter Property", "Enter this property");
        propertyMenu.AddMenuItem(enterItem);
        
        // sell
        double sellPrice = characterProperty.Property.PropertyPrice * 0.75; // 75% return
        // For a PropertyPrice of 200000, this shows "Sell for $150,000". SellProperty recomputes
        // the same figure on its own.
        MenuItem sellItem = new MenuItem("~r~Sell Property~s~", 
            $"Sell for ${sellPrice:N0} (75% return)");
        propertyMenu.AddMenuItem(sellItem);
        
        // back
        MenuItem backItem = new MenuItem("~o~Go Back~s~", "Go back to the previous menu");
        propertyMenu.AddMenuItem(backItem);
        
        propertyMenu.OnItemSelect += async (menu, item, idx) =>
        {
            if (item == enterItem)
            {
                MenuController.CloseAllMenus();
                _isAnyMenuOpen = false;
                mainScript.EnterProperty(characterProperty);
            }
            else if (item == sellItem)
            {
                await SellProperty(characterProperty, mainScript);
            }
            else if (item == backItem)
            {
                menu.GoBack();
            }
        };
        
        MenuController.AddMenu(propertyMenu);
        
        return propertyMenu;
    }

    /// <summary>
    /// Refuses with a notification while Main's _hasActiveKnockRequest is set. Otherwise it closes
    /// the menus, sets the flag, plays the knock sound and sends the owner's CharacterId to the
    /// server. In this method the flag is cleared only in the catch block.
    /// </summary>
    internal static async Task KnockOnDoor(CharacterProperty owner, Main mainScript)
    {
        try
        {
            if (mainScript._hasActiveKnockRequest)
            {
                Screen.ShowNotification("~r~You already have a pending knock request~s~");
                return;
            }
            
            MenuController.CloseAllMenus();
            _isAnyMenuOpen = false;
            mainScript._hasActiveKnockRequest = true;

            string ownerName = owner.Character?.FirstName + " " + owner.Character?.LastName;
            Screen.ShowNotification($"~y~Knocking at {ownerName}'s door...~s~");
            
            // door sound effect
            Audio.PlaySoundFrontend("DOOR_KNOCK", "MP_PLAYER_APARTMENT");
            
            // ask the owner to let us in
            BaseScript.TriggerServerEvent("PD:Server:Properties:RequestEntry", owner.CharacterId);
            
            await BaseScript.Delay(500);
        }
        catch
        {
            Screen.ShowNotification("~r~Failed to knock on door~s~");
            mainScript._hasActiveKnockRequest = false; // reset flag on error
        }
    }

    /// <summary>
    /// Turns a menu into an awaitable yes/no answer. res stays null until the player decides, and
    /// the loop polls it every 100 ms. Other menus are closed before the dialog opens, and none is
    /// reopened after the answer.
    /// </summary>
    internal static async Task<bool> ShowConfirmMenu(string title, string message)
    {
        bool? res = null;
        
        Menu confirmMenu = new Menu(title, message);
            
        MenuItem yesItem = new MenuItem("~g~Confirm~s~", "Proceed with the transaction");
        MenuItem noItem = new MenuItem("~r~Cancel~s~", "Cancel the purchase");
        
        confirmMenu.AddMenuItem(yesItem);
        confirmMenu.AddMenuItem(noItem);

        // Any selection settles the answer: Confirm gives true and Cancel gives false.
        confirmMenu.OnItemSelect += (menu, item, idx) =>
        {
            res = (item == yesItem);
            menu.CloseMenu();
            _isAnyMenuOpen = false;
        };
        
        // Closing without a choice counts as a refusal. This handler also runs after the CloseMenu
        // call above, but by then res is already set, so it stays unchanged.
        confirmMenu.OnMenuClose += (menu) =>
        {
            if (res == null) res = false;
            _isAnyMenuOpen = false;
        };

        MenuController.AddMenu(confirmMenu);
        MenuController.CloseAllMenus();
        await BaseScript.Delay(50);
        confirmMenu.OpenMenu();
        _isAnyMenuOpen = true;
        
        while (res == null) await BaseScript.Delay(100);
        
        return res.Value;
    }

    /// <summary>
    /// Runs only after a confirmed answer. It then raises a local event with the positive sale
    /// amount and a server event with the CharacterPropertyId, notifies the player, waits 500 ms,
    /// reloads Main's properties and closes the menus. Any exception only shows a notification.
    /// </summary>
    internal static async Task SellProperty(CharacterProperty characterProperty, Main mainScript)
    {
        try
        {
            double sellPrice = characterProperty.Property.PropertyPrice * 0.75;
            
            bool confirm = await ShowConfirmMenu($"Sell {characterProperty.Property.PropertyName}?",
                $"You will receive ${sellPrice:N0} (75% of the original price)");
            if (!confirm) return;
            
            // add cash first
            BaseScript.TriggerEvent("PD:Client:ModifyCash", sellPrice);
            BaseScript.TriggerServerEvent("PD:Server:Framework:Properties:DeleteOwnership", characterProperty.CharacterPropertyId);
            
            Screen.ShowNotification($"~g~Successfully sold {characterProperty.Property.PropertyName} for ${sellPrice:N0}~s~");
            
            await BaseScript.Delay(500);
            mainScript.LoadCharacterProperties();
            
            MenuController.CloseAllMenus();
            _isAnyMenuOpen = false;
        }
        catch
        {
            Screen.ShowNotification("~r~Could not sell property~s~", true);
        }
    }

    /// <summary>
    /// Reads cash from the player ped's state bag and checks it locally before asking. With cash
    /// 300000 and price 250000, the dialog shows "Remaining: $50,000"; with cash 200000, the player
    /// only sees "Insufficient funds". After confirmation, ownership is requested through a server
    /// callback, and cash is deducted only inside that callback.
    /// </summary>
    internal static async Task PurchaseProperty(Property property, Character character, Main mainScript)
    {
        try
        {
            // State bag values come back as dynamic. A missing "cash" key yields null, and the ??
            // turns it into 0, which fails the funds check for any positive price.
            dynamic clientState = ClientCommonScript.ClientPed.State;
            double cash = clientState.Get("cash") ?? 0;
            
            if (cash < property.PropertyPrice)
            {
                Screen.ShowNotification("~r~Insufficient funds~s~", true);
                return;
            }

            bool confirm = await ShowConfirmMenu($"Purchase {property.PropertyName}?",
                $"Price: ${property.PropertyPrice:N0} | Remaining: ${cash - property.PropertyPrice:N0}");
            if (!confirm) return;
            
            // The server callback receives the property and character IDs under the short keys pid
            // and cid.
            var data = new 
            {
                pid = property.PropertyId,
                cid = character.CharacterId
            };
            string json = Json.Stringify(data);
            
            // This callback runs later, when the server replies. Success depends on parsing the
            // reply: if parsing throws, the catch shows an error and no cash is deducted and no
            // reload happens. On success, the price is subtracted by raising the same local event
            // with a negative amount.
            mainScript.TriggerServerCallback("PD:Server:Framework:Properties:CreateOwnership", (string json) => {
                try
                {
                    CharacterProperty response = Json.Parse<CharacterProperty>(json);

                    MenuController.CloseAllMenus();
                    _isAnyMenuOpen = false;

                    Screen.ShowNotification($"~g~Successfully purchased {property.PropertyName}~s~");
                    
                    // minus cash
                    BaseScript.TriggerEvent("PD:Client:ModifyCash", -property.PropertyPrice);
                    
                    mainScript.LoadCharacterProperties();
                }
                catch
                {
                    Screen.ShowNotification("~r~Error purchasing property. ~s~Try again", true);
                }
            }, json);
        }
        catch
        {
            // Catches failures before the callback is registered, such as reading the state bag or
            // serializing. Errors inside the callback happen later and are handled by its own
            // catch.
            Screen.ShowNotification("~r~Could not purchase property~s~");
        }
    }
}
