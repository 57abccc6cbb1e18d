/*
 * Plays the Unity editor's part for a scene: scenes are not written, so a scene is built from its
 * root controller. The builder makes a game object with that controller and fills every serialized
 * field that is null, and every empty list of a plain serializable row, as a scene would, before
 * the object wakes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Builds a scene from root controller types. Build makes an inactive object for each root
    /// through GetController. GetController keeps one controller per type for the build, then has
    /// Fill walk the serialized fields and Make create a child object, component, array, list or
    /// serializable instance for each null field, recursing into the game's own components. After
    /// that, the per-name sceneValues and per-type nestedParts preset and regroup what was made.
    /// The root objects are switched on last, so no controller wakes with a field still empty. The
    /// static buildingControllers and buildingCreated let the scene helpers add to the build in
    /// progress.
    /// </summary>
    public static class SceneBuilder
    {
        /// <summary>How many elements a serialized array or list gets, the same for every field.</summary>
        public const int ArrayLength = 3;

        /// <summary>
        /// For a GameObject-typed template field, the component that the code takes from its copies.
        /// </summary>
        private static readonly Dictionary<string, Type> prefabComponents = new Dictionary<string, Type>
        {
            ["profileSelectPrefab"] = typeof(ProfileSelectController),
            ["obtainedNodePrefab"] = typeof(ObtainedNodeController),
            ["axieSelectionPrefab"] = typeof(AxieSelectionController),
            ["metaSelectPrefab"] = typeof(MetaSelectNodeController),
            ["primalCoreSelectPrefab"] = typeof(PrimalCoreSelectNodeController),
            ["manaCoreNodePrefab"] = typeof(ManaForgeNodeController),
            ["metaNodePrefab"] = typeof(MetaForgeNodeController),
            ["metaCraftNodePrefab"] = typeof(MetaForgeNodeController),
            ["primalNodePrefab"] = typeof(PrimalForgeNodeController),
            ["primalEnchantNodePrefab"] = typeof(PrimalEnchantNodeController),
            ["marketplaceSellItemNodePrefab"] = typeof(MarketplaceSellItemNodeController),
            ["marketplaceListingItemNodePrefab"] = typeof(MarketplaceListingItemNodeController),
            ["bidHistoryNodePrefab"] = typeof(MarketplaceBidHistoryNodeController),
            ["marketplaceAuctionItemNodePrefab"] = typeof(MarketplaceAuctionItemNodeController),
            ["marketplaceBidNodePrefab"] = typeof(MarketplaceBidNodeController),
            ["stageGroupNodePrefab"] = typeof(AxieStageGroupNodeController),
            ["stageNodePrefab"] = typeof(AxieStageNodeController),
            ["selectedBoxRef"] = null,
            ["inventoryNodePrefab"] = typeof(InventoryNodeController),
        };

        /// <summary>
        /// The layout group that the content of a controller's scroll view carries; every content
        /// also carries a ContentSizeFitter.
        /// </summary>
        private static readonly Dictionary<Type, Type> scrollContentLayouts = new Dictionary<Type, Type>
        {
            [typeof(ProfileController)] = typeof(GridLayoutGroup),
            [typeof(ObtainedController)] = typeof(HorizontalLayoutGroup),
        };

        /// <summary>
        /// Controllers whose arrays and lists hold one element a part slot rather than the usual
        /// number.
        /// </summary>
        private static readonly Dictionary<Type, int> arrayLengths = new Dictionary<Type, int>
        {
            [typeof(SpiritMorphController)] = 6,
            [typeof(InventoryController)] = 7,
        };

        /// <summary>Objects that the code lays out as a vertical group that fits its content.</summary>
        private static readonly HashSet<string> verticalLayoutRoots = new HashSet<string> { "skillScrollRoot", "manageMorphRoot" };

        private static readonly Assembly gameAssembly = typeof(TipsController).Assembly;

        /// <summary>
        /// Objects that the code finds by name rather than through a field, each with its component,
        /// created under the controller that looks for them, after its fields, at a path whose
        /// missing parents are made as plain objects (a scroll view gets its viewport and content).
        /// </summary>
        private static readonly Dictionary<Type, (string, Type)[]> namedObjects = new Dictionary<Type, (string, Type)[]>
        {
            [typeof(TransitionHelper)] = new[] { ("ScreenLoader", typeof(Animator)) },
            [typeof(LandScoutIndexPopupController)] = new[]
            {
                ("popupRoot/PopupPanel", typeof(Image)),
                ("popupRoot/PopupPanel/Text_Title", typeof(TextMeshProUGUI)),
                ("popupRoot/PopupPanel/ScrollView", typeof(ScrollRect)),
                (LandRow + "LandImage", typeof(Image)),
                (LandRow + "LandName", typeof(TextMeshProUGUI)),
                (LandRow + "StatGroup/MapSizeStat/MapSize", typeof(Image)),
                (LandRow + "StatGroup/MapSizeStat/Count", typeof(TextMeshProUGUI)),
                (LandRow + "StatGroup/RateStat/Rate", typeof(Image)),
                (LandRow + "StatGroup/RateStat/Count", typeof(TextMeshProUGUI)),
                (LandRow + "StatGroup/PremiumStat/Premium", typeof(TextMeshProUGUI)),
                (LandRow + "Info", typeof(Button)),
                ("popupRoot/PopupPanel/Button_Close", typeof(Button)),
            },
            [typeof(LandDropIndexPopupController)] = new[]
            {
                ("popupRoot/PopupPanel", typeof(Image)),
                ("popupRoot/PopupPanel/Text_Title", typeof(TextMeshProUGUI)),
                ("popupRoot/PopupPanel/ScrollView", typeof(ScrollRect)),
                (DropRow + "RarityFrame", typeof(Image)),
                (DropRow + "DropImage", typeof(Image)),
                (DropRow + "DropName", typeof(TextMeshProUGUI)),
                (DropRow + "Quantity", typeof(TextMeshProUGUI)),
                (DropRow + "StatRate/Image", typeof(Image)),
                (DropRow + "StatRate/Text_Value", typeof(TextMeshProUGUI)),
                (DropRow + "Stat/Image", typeof(Image)),
                (DropRow + "Stat/Text_Value", typeof(TextMeshProUGUI)),
                ("popupRoot/PopupPanel/Button_Close", typeof(Button)),
            },
            [typeof(ManaForgeController)] = new[]
            {
                ("forgePanel/ManaFilterGroup/ManaEffectFilter/EffectText", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaFilterGroup/ManaEffectFilter/Button_Stage_Arrow_L", typeof(Button)),
                ("forgePanel/ManaFilterGroup/ManaEffectFilter/Button_Stage_Arrow_R", typeof(Button)),
                ("forgePanel/ManaFilterGroup/ManaFilter/ManaTypeText", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaFilterGroup/ManaFilter/Button_Stage_Arrow_L", typeof(Button)),
                ("forgePanel/ManaFilterGroup/ManaFilter/Button_Stage_Arrow_R", typeof(Button)),
                ("forgePanel/ManaFilterGroup/GradeFilter/GradeText", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaFilterGroup/GradeFilter/Button_Stage_Arrow_L", typeof(Button)),
                ("forgePanel/ManaFilterGroup/GradeFilter/Button_Stage_Arrow_R", typeof(Button)),
                ("forgePanel/Button_Info", typeof(Button)),
                ("forgePanel/ManaGroupRight/ManaCoreNode/Frame", typeof(Image)),
                ("forgePanel/ManaGroupRight/ManaCoreNode/ManaCore", typeof(Image)),
                ("forgePanel/ManaGroupRight/ManaCoreNode/Name", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaGroupRight/ManaCoreNode/Grade/TextGrade", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaGroupRight/ManaCoreNode/Badge_ChargeTiers/Text_ChargeTiers", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaGroupRight/ManaCoreNode/Badge_ActiveTiers/Text_ActiveTiers", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaGroupRight/ManaCoreNode/Badge_ManaColor/Mana", typeof(Image)),
                ("forgePanel/ManaGroupRight/ManaCoreNode/Badge_ManaColor/Text_ManaColor", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaGroupRight/ManaCoreNode/FavouriteButton", typeof(Button)),
                ("forgePanel/ManaGroupRight/ManaCoreNode/FavouriteButton/StarOn", null),
                ("forgePanel/ManaGroupRight/ManaCoreNode/FavouriteButton/StarOff", null),
                ("forgePanel/ManaGroupRight/ManaTierPanel/Mana Tier 1/BaseFactor", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaGroupRight/ManaTierPanel/Mana Tier 2/BaseFactor", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaGroupRight/ManaTierPanel/Mana Tier 3/BaseFactor", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaGroupRight/ManaTierPanel/Mana Tier 4/BaseFactor", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaGroupRight/ManageButtonGroup/Text_SlotCount", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaGroupRight/ManageButtonGroup/QuantityCount/Text_Qty", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaGroupRight/ManageButtonGroup/Button_Upgrade", typeof(Button)),
                ("forgePanel/ManaGroupRight/ManageButtonGroup/Button_Upgrade/Text_Upgrade", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaGroupRight/ManageButtonGroup/Button_Reset", typeof(Button)),
                ("forgePanel/ManaGroupRight/ManageButtonGroup/Button_Reset/ResetGain", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaGroupRight/ManageButtonGroup/Button_Salvage", typeof(Button)),
                ("forgePanel/ManaGroupRight/ManageButtonGroup/Button_Salvage/SalvageGain", typeof(TextMeshProUGUI)),
                ("forgePanel/ManaGroupRight/ManageButtonGroup/Button_Unequip", typeof(Button)),
            },
        };

        private const string LandRow = "popupRoot/PopupPanel/ScrollView/Viewport/Content/LandNode/";
        private const string DropRow = "popupRoot/PopupPanel/ScrollView/Viewport/Content/LandDropNode/";

        /// <summary>
        /// Fields (Type.field) that the scene leaves unassigned, for the code to find their objects
        /// by name or fill as it runs: null, or an empty list.
        /// </summary>
        private static readonly HashSet<string> unassignedFields = new HashSet<string>
        {
            "LandScoutIndexPopupController.titleText", "LandScoutIndexPopupController.scrollRect",
            "LandScoutIndexPopupController.contentRoot", "LandScoutIndexPopupController.landNodeTemplate",
            "LandDropIndexPopupController.titleText", "LandDropIndexPopupController.scrollRect",
            "LandDropIndexPopupController.contentRoot", "LandDropIndexPopupController.landDropNodeTemplate",
            "PrimalForgeController.primalForgeNodeControllers", "PrimalEnchantController.primalEnchantNodeControllers",
            "MarketplaceSellController.marketplaceListingItemNodeControllers", "MarketplaceSellController.marketplaceSellItemNodeControllers",
            "MarketplaceBidHistoryController.controllers", "InventoryController.inventoryNodeControllers",
            "BattleState.currentPlayer", "BattleState.targetPlayer", "BattleState.currentAxie", "BattleState.player2", "PlayerState.axies",
            "BoardState.gems", "BoardState.gemsToResetList", "BoardState.gemsExplosionList", "BoardState.explodedSpecialGemList",
            "BoardState.postSwapGem", "BoardState.gemPrefabs", "BoardState.specialGemPrefabs",
            "AxieBattleInputController.selectedBox", "AxieBattleInputController.selectedGem",
            "AxieBattleInputController.fromGem", "AxieBattleInputController.targetGem",
        };

        /// <summary>
        /// Values that the scene's inspector sets on the object of that name, given the scene's
        /// controller of a type, applied before the scene wakes.
        /// </summary>
        private static readonly Dictionary<string, Action<Component, Func<Type, MonoBehaviour>>> sceneValues = new Dictionary<string, Action<Component, Func<Type, MonoBehaviour>>>
        {
            ["settingButtonControllers0"] = (c, find) => Toggle(c, "FASTMODE", false, ((SpeedController)find(typeof(SpeedController))).Reload),
            ["settingButtonControllers1"] = (c, find) => Toggle(c, "STARTERAXIE", true, ((StarterAxieController)find(typeof(StarterAxieController))).Reload),
            ["settingButtonControllers2"] = (c, find) => Toggle(c, "HIDE_TIPS", false, ((TipsController)find(typeof(TipsController))).RefreshTips),
            ["ForgeController"] = (c, find) => ForgeScene((ForgeController)c),
            ["AxieBattleController"] = (c, find) => BattleScene((AxieBattleController)c),
            ["InventoryController"] = (c, find) => InventoryScene((InventoryController)c),
            ["LabResearchController"] = (c, find) => ((LabResearchController)c).labResearchPanel.SetActive(false),
            ["AxieStageSelectController"] = (c, find) => StageSelectScene((AxieStageSelectController)c),
            ["BossRaidController"] = (c, find) => BossRaidScene((BossRaidController)c),
        };

        /// <summary>
        /// Parts that the code hides and shows through a root, each list a root and the parts that
        /// the scene nests under it, for every object of that type, templates included.
        /// </summary>
        private static readonly Dictionary<Type, string[][]> nestedParts = new Dictionary<Type, string[][]>
        {
            [typeof(AxieSelectedController)] = new[]
            {
                new[] { "axieRootPanel", "axieImage", "axieClassImage", "axieCardBaseImage", "axieName", "axieLevel", "axieSpiritGrade" },
                new[] { "primalCoreEffectRoots", "primalEffectImages", "primalCoreFactorTexts" },
                new[] { "manaCoreEffectRoots", "manaCoreEffectImages", "manaCoreFactorTexts" },
                new[] { "manaCoreImageRoot", "manaCoreImage" },
                new[] { "enchantRoot", "enchantTypeImage", "enchantFactorText" },
            },
            [typeof(AxieSelectionController)] = new[] { new[] { "rootObject", "axieImage", "axieClassImage", "axieCardBaseImage", "axieName", "axieLevel", "axieSpiritGrade" } },
            [typeof(PrimalCoreSelectNodeController)] = new[]
            {
                new[] { "primalCoreEffectRoots", "effectTypeImages", "primalCoreFactorTexts" },
                new[] { "enchantRoot", "enchantTypeImage", "enchantFactorText" },
            },
            [typeof(PrimalForgeController)] = new[]
            {
                new[] { "primalCoreEffectRoots", "effectTypeImages", "primalCoreFactorTexts" },
                new[] { "enchantRoot", "enchantTypeImage", "enchantFactorText" },
            },
            [typeof(ObtainedController)] = new[]
            {
                new[] { "itemRoot", "itemImage", "itemQuantityText" },
                new[] { "axieRoot", "axieImage", "axieDescText" },
                new[] { "equipRoot", "equipRankFrame", "equipImage", "equipNameText", "equipGradeText" },
            },
        };

        private static Dictionary<Type, MonoBehaviour> buildingControllers;
        private static List<GameObject> buildingCreated;

        /// <summary>Builds a scene whose root objects are new objects carrying the given controllers.</summary>
        public static void Build(params Type[] rootTypes)
        {
            Dictionary<Type, MonoBehaviour> controllers = buildingControllers = new Dictionary<Type, MonoBehaviour>();
            List<GameObject> created = buildingCreated = new List<GameObject>();
            foreach (Type rootType in rootTypes)
                GetController(rootType, controllers, created);
            foreach (Component component in created.ToList().SelectMany(g => g.GetComponentsInChildren<Component>(true)))
            {
                if (sceneValues.TryGetValue(component.gameObject.name, out Action<Component, Func<Type, MonoBehaviour>> apply) && component is MonoBehaviour)
                    apply(component, type => GetController(type, controllers, created));
                if (nestedParts.TryGetValue(component.GetType(), out string[][] nests))
                {
                    foreach (string[] nest in nests)
                        Nest(component, nest[0], nest.Skip(1).ToArray());
                }
            }
            foreach (GameObject gameObject in created)
                gameObject.SetActive(true);
        }

        /// <summary>Finds the game's type of that name.</summary>
        public static Type FindType(string typeName)
        {
            return gameAssembly.GetType(typeName);
        }

        private static MonoBehaviour GetController(Type type, Dictionary<Type, MonoBehaviour> controllers, List<GameObject> created)
        {
            if (controllers.TryGetValue(type, out MonoBehaviour existing))
                return existing;
            GameObject gameObject = new GameObject(type.Name);
            gameObject.SetActive(false);
            created.Add(gameObject);
            MonoBehaviour controller = (MonoBehaviour)gameObject.AddComponent(type);
            controllers[type] = controller;
            Fill(controller, gameObject.transform, controllers, created);
            if (namedObjects.TryGetValue(type, out (string, Type)[] namedChildren))
            {
                foreach ((string path, Type componentType) in namedChildren)
                    MakeNamed(path, componentType, gameObject.transform);
            }
            return controller;
        }

        private static void Fill(object target, Transform owner, Dictionary<Type, MonoBehaviour> controllers, List<GameObject> created)
        {
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                object value = field.GetValue(target);
                // A loaded Unity scene leaves an unassigned reference empty, but here every null
                // serialized field is filled, except fields listed in unassignedFields. Those get
                // null, or a new empty list for a non-array list type.
                if (unassignedFields.Contains(target.GetType().Name + "." + field.Name))
                    field.SetValue(target, typeof(IList).IsAssignableFrom(field.FieldType) && !field.FieldType.IsArray ? Activator.CreateInstance(field.FieldType) : null);
                else if (value is UnityEngine.Object engineObject ? engineObject == null : value == null)
                    field.SetValue(target, Make(field.FieldType, field.Name, owner, controllers, created,
                        arrayLengths.TryGetValue(target.GetType(), out int length) ? length : ArrayLength));
                else if (value is IList rows && rows.Count == 0 && field.FieldType.IsGenericType && IsPlainSerializable(field.FieldType.GetGenericArguments()[0]))
                {
                    for (int i = 0; i < ArrayLength; i++)
                        rows.Add(Row(field.FieldType.GetGenericArguments()[0], field.Name + i, owner, controllers, created));
                }
            }
        }

        /// <summary>A row of a serialized list: one object holds its parts, and is its root where it has one.</summary>
        private static object Row(Type type, string name, Transform owner, Dictionary<Type, MonoBehaviour> controllers, List<GameObject> created)
        {
            object row = Activator.CreateInstance(type);
            GameObject rowObject = MakeChild(name, owner, null, true).gameObject;
            if (type.GetField("root")?.FieldType == typeof(GameObject))
                type.GetField("root").SetValue(row, rowObject);
            Fill(row, rowObject.transform, controllers, created);
            return row;
        }

        private static object Make(Type type, string name, Transform owner, Dictionary<Type, MonoBehaviour> controllers, List<GameObject> created,
            int length = ArrayLength)
        {
            // A string field gets its own field name as text, where a Unity scene would hold
            // whatever the inspector set.
            if (type == typeof(string))
                return name;
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                // Elements are made only when they are game objects or components, and then
                // ArrayLength of them (or the controller's arrayLengths count). Any other element
                // type gets an empty array or list.
                Array array = Array.CreateInstance(elementType, IsFilled(elementType) ? length : 0);
                for (int i = 0; i < array.Length; i++)
                    array.SetValue(MakeElement(elementType, name + i, owner, controllers, created), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type elementType = type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(type);
                for (int i = 0; IsFilled(elementType) && i < length; i++)
                    list.Add(MakeElement(elementType, name + i, owner, controllers, created));
                return list;
            }
            if (type == typeof(GameObject))
            {
                if (IsTemplate(name))
                {
                    prefabComponents.TryGetValue(name, out Type componentType);
                    Component template = MakeChild(name, Prefabs(owner), componentType, true);
                    if (componentType != null)
                        Fill(template, template.transform, controllers, created);
                    return template.gameObject;
                }
                GameObject made = MakeChild(name, owner, null, true).gameObject;
                if (verticalLayoutRoots.Contains(name))
                {
                    made.AddComponent<VerticalLayoutGroup>();
                    made.AddComponent<ContentSizeFitter>();
                }
                return made;
            }
            if (typeof(MonoBehaviour).IsAssignableFrom(type) && type.Assembly == gameAssembly && !IsTemplate(name))
                return GetController(type, controllers, created);
            if (typeof(Component).IsAssignableFrom(type))
            {
                // A field of the abstract layout group gets a concrete one.
                if (type == typeof(LayoutGroup))
                    type = typeof(GridLayoutGroup);
                Component component = IsTemplate(name) ? MakeChild(name, Prefabs(owner), type, true) : MakeChild(name, owner, type, true);
                if (type.Assembly == gameAssembly)
                    Fill(component, component.transform, controllers, created);
                if (component is ScrollRect scrollRect)
                    MakeScrollParts(scrollRect, owner);
                return component;
            }
            if (typeof(UnityEventBase).IsAssignableFrom(type) || (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null))
            {
                object value = Activator.CreateInstance(type);
                Fill(value, owner, controllers, created);
                return value;
            }
            return null;
        }

        /// <summary>An element of an array or list: a controller type gets an instance of its own.</summary>
        private static object MakeElement(Type type, string name, Transform owner, Dictionary<Type, MonoBehaviour> controllers, List<GameObject> created)
        {
            if (!typeof(MonoBehaviour).IsAssignableFrom(type) || type.Assembly != gameAssembly)
                return Make(type, name, owner, controllers, created);
            Component component = MakeChild(name, owner, type, true);
            Fill(component, component.transform, controllers, created);
            return component;
        }

        private static void Toggle(Component component, string key, bool defaultToTrue, UnityAction afterToggle)
        {
            AxieSettingButtonController toggle = (AxieSettingButtonController)component;
            toggle.key = key;
            toggle.defaultToTrue = defaultToTrue;
            toggle.afterToggleEvent.AddListener(afterToggle);
        }

        private static void MakeNamed(string path, Type componentType, Transform owner)
        {
            Transform parent = owner;
            string[] names = path.Split('/');
            for (int i = 0; i < names.Length - 1; i++)
                parent = parent.Find(names[i]) ?? MakeChild(names[i], parent, null, true).transform;
            // The named object is made even when an object of that name already exists at that
            // path, because Find is used only for the parents.
            if (MakeChild(names[names.Length - 1], parent, componentType, true) is ScrollRect scrollRect)
                MakeScrollParts(scrollRect, owner);
        }

        /// <summary>
        /// The forge's screen: its grid cells are recorded as they are bound, so its cell list
        /// starts empty; it marks one grade of each grade filter, "All Grades" included; each part
        /// sits under the part that shows and hides it, and the whole screen under its closed
        /// panel.
        /// </summary>
        private static void ForgeScene(ForgeController forge)
        {
            forge.metaForgeNodeControllers.ForEach(node => UnityEngine.Object.DestroyImmediate(node.gameObject));
            forge.metaForgeNodeControllers.Clear();
            forge.gradeSelectedRoots = Enumerable.Range(0, AxieDatabaseHelper.GetMaxMetaGrade() + 1)
                .Select(i => i < forge.gradeSelectedRoots.Length ? forge.gradeSelectedRoots[i] : MakeChild("gradeSelectedRoots" + i, forge.transform, null, true).gameObject).ToArray();
            Nest(forge, "traitRoots", "traitBorderImages", "traitTypeTexts", "traitValueTexts", "traitUpgradeRoots");
            Nest(forge, "specialRoots", "specialBorderImages", "specialTypeTexts", "specialValueTexts", "specialUpgradeRoots");
            Nest(forge, "upgradeStatsRoot", "upgradeEssenceImage", "upgradeEssenceCostText", "upgradeShardCostText", "upgradeSuccessRateText", "upgradeOldMetaImage", "upgradeNewMetaImage");
            Nest(forge, "upgradeButtonRoot", "upgradeButton", "upgradeButtonCanvasGroup");
            Nest(forge, "salvageButtonRoot", "salvageButtonCanvasGroup", "salvageGainText", "salvageEssenceImage");
            Nest(forge, "craftButtonRoot", "essenceImage", "essenceCostText", "shardCostText", "craftButton", "craftButtonCanvasGroup", "crystalQuantityLabel", "crystalCraftLabel");
            Nest(forge, "craftEssenceButtonRoot", "fragmentCostText", "fragmentShardCostText", "fragmentCraftButton", "craftEssenceButtonCanvasGroup", "itemQuantityText");
            Nest(forge, "favouriteButtonRoot", "starOnRoot", "starOffRoot");
            Nest(forge, "manageButtonRoot", "upgradeStatsRoot", "upgradeButtonRoot", "salvageButtonRoot", "unequipButton");
            Nest(forge, "metaDetailsPanel", "metaImage", "affinityImage", "metaRankText", "metaNameText", "traitRoots", "specialRoots", "manageButtonRoot",
                "craftButtonRoot", "craftEssenceButtonRoot", "favouriteButtonRoot");
            Nest(forge, "filterPanel", "effectFilterText", "typeFilterText", "gradeSelectedRoots");
            foreach (Transform part in Enumerable.Range(0, forge.transform.childCount).Select(forge.transform.GetChild).ToList())
            {
                if (part.gameObject != forge.forgePanel && part.name != "Prefabs")
                    part.SetParent(forge.forgePanel.transform, false);
            }
            forge.forgePanel.SetActive(false);
        }

        /// <summary>
        /// The inventory's screen: each stat row holds its texts and icon, each button its labels,
        /// the details panel its parts, and the whole screen sits under its closed panel.
        /// </summary>
        private static void InventoryScene(InventoryController inventory)
        {
            Nest(inventory, "statRoots", "statNameTexts", "statValueTexts", "statImages");
            Nest(inventory, "openAllButton", "openAllText");
            Nest(inventory, "upgradeButton", "upgradeButtonGroup", "upgradeCostText");
            Nest(inventory, "salvageButton", "salvageButtonGroup", "salvageGainText");
            Nest(inventory, "salvageAllButtons", "salvageAllGainText", "salvageAllButtonText");
            Nest(inventory, "primalCoreButtons", "upgradeButton", "salvageButton");
            Nest(inventory, "detailsPanel", "itemBorder", "itemImage", "itemRankNameText", "itemNameText", "itemDescText", "itemQuantityText",
                "statRoots", "infoButtonRoot", "unequipButton", "useButton", "openButton", "openAllButton", "primalCoreButtons", "salvageAllButtons");
            foreach (Transform part in Enumerable.Range(0, inventory.transform.childCount).Select(inventory.transform.GetChild).ToList())
            {
                if (part.gameObject != inventory.inventoryPanel && part.name != "Prefabs")
                    part.SetParent(inventory.inventoryPanel.transform, false);
            }
            inventory.inventoryPanel.SetActive(false);
        }

        /// <summary>
        /// Puts the objects of the child fields under the object of the parent field, as a scene
        /// nests them; a list parent takes the elements of each list child one by one.
        /// </summary>
        private static void Nest(Component owner, string parent, params string[] children)
        {
            object parentValue = owner.GetType().GetField(parent).GetValue(owner);
            foreach (object childValue in children.Select(child => owner.GetType().GetField(child).GetValue(owner)))
            {
                IList childList = childValue as IList ?? new[] { childValue };
                for (int i = 0; i < childList.Count; i++)
                    TransformOf(childList[i]).SetParent(TransformOf(parentValue is IList parents ? parents[i] : parentValue), false);
            }
        }

        private static Transform TransformOf(object part)
        {
            return part is GameObject gameObject ? gameObject.transform : ((Component)part).transform;
        }

        /// <summary>
        /// The Battle scene: the enemy side with an input of its own, both inputs' blockers closed,
        /// the board's floor under row 0 and its gem templates (Moon, Star, Sun, Power; Rainbow),
        /// and the result panel closed, holding the result text.
        /// </summary>
        private static void BattleScene(AxieBattleController controller)
        {
            BattleState battleState = controller.battleState;
            battleState.player2 = (PlayerState)MakeElement(typeof(PlayerState), "player2", battleState.transform, buildingControllers, buildingCreated);
            battleState.player2.inputController = (AxieBattleInputController)MakeElement(typeof(AxieBattleInputController), "enemyInputController", battleState.player2.transform, buildingControllers, buildingCreated);
            foreach (AxieBattleInputController input in new[] { battleState.player1.inputController, battleState.player2.inputController })
            {
                input.tipsBlocker.SetActive(false);
                input.settingsBlocker.SetActive(false);
            }
            BoardState board = battleState.board;
            BoxCollider2D floor = (BoxCollider2D)MakeChild("floor", board.transform, typeof(BoxCollider2D), true);
            floor.size = new Vector2(board.xCount, 1f);
            floor.transform.localPosition = new Vector3((board.xCount - 1) / 2f, -1f, 0f);
            board.gemPrefabs = new[] { AxieGemType.Moon, AxieGemType.Star, AxieGemType.Sun, AxieGemType.Power }.Select(type => GemTemplate(type, board.transform)).ToArray();
            board.specialGemPrefabs = GemTemplate(AxieGemType.Rainbow, board.transform);
            AxieBattleUIController ui = controller.uiController;
            ui.resultText.transform.SetParent(ui.resultPanel.transform, false);
            ui.resultPanel.SetActive(false);
        }

        /// <summary>
        /// The stage map: every part under its closed panel, and a stage's number on the look of an
        /// unlocked stage.
        /// </summary>
        private static void StageSelectScene(AxieStageSelectController stageSelect)
        {
            Nest(stageSelect.stageNodePrefab.GetComponent<AxieStageNodeController>(), "activeStageRoot", "activeStageText");
            foreach (Transform part in Enumerable.Range(0, stageSelect.transform.childCount).Select(stageSelect.transform.GetChild).ToList())
            {
                if (part.gameObject != stageSelect.stageSelectPanel && part.name != "Prefabs")
                    part.SetParent(stageSelect.stageSelectPanel.transform, false);
            }
            stageSelect.stageSelectPanel.SetActive(false);
        }

        /// <summary>
        /// The boss raids: each boss's art (a blank placeholder), the reward and requirement slots
        /// with their frame, icon and quantity, and each label and message inside the button or
        /// state that shows it.
        /// </summary>
        private static void BossRaidScene(BossRaidController controller)
        {
            controller.visualMappings = new[] { "boss-thornberry", "boss-ghost", "boss-chimera" }.Select(id => new BossRaidVisualMapping
            {
                bossRaidBaseId = id, lobbyIcon = Resources.Load<Sprite>("Bosses/" + id), detailArtwork = Resources.Load<Sprite>("Bosses/" + id)
            }).ToList();
            BossRaidLobbyView lobby = controller.lobbyView;
            Nest(lobby, "claimAllButton", "claimAllLabel");
            Nest(lobby, "emptyState", "emptyText");
            Nest(lobby, "errorState", "errorText");
            Nest(lobby.rowPrefab, "claimButton", "claimButtonText");
            BossRaidDetailView detail = controller.detailView;
            detail.ownerRewardSlots = RewardSlots(detail.transform, "ownerRewardSlots");
            detail.contributorRewardSlots = RewardSlots(detail.transform, "contributorRewardSlots");
            detail.mvpRewardSlots = RewardSlots(detail.mvpRewardRoot.transform, "mvpRewardSlots");
            Nest(detail, "battleButton", "battleButtonText");
            Nest(detail, "endedButton", "endedButtonText");
            Nest(detail, "ownerClaimButton", "ownerClaimButtonText");
            Nest(detail, "contributorClaimButton", "contributorClaimButtonText");
            Nest(detail, "mvpClaimButton", "mvpClaimButtonText");
            Nest(detail, "errorState", "errorText");
            BossRaidSummonView summon = controller.summonView;
            summon.ownerRewardSlots = RewardSlots(summon.transform, "ownerRewardSlots");
            summon.contributorRewardSlots = RewardSlots(summon.transform, "contributorRewardSlots");
            summon.mvpRewardSlots = RewardSlots(summon.mvpRewardRoot.transform, "mvpRewardSlots");
            summon.requirementSlots = RewardSlots(summon.transform, "requirementSlots");
            Nest(summon, "summonButton", "summonButtonText");
            Nest(summon, "errorState", "errorText");
        }

        private static BossRaidRewardSlotView[] RewardSlots(Transform parent, string name)
        {
            return Enumerable.Range(0, ArrayLength)
                .Select(i => (BossRaidRewardSlotView)Row(typeof(BossRaidRewardSlotView), name + i, parent, buildingControllers, buildingCreated)).ToArray();
        }

        private static GameObject GemTemplate(AxieGemType gemType, Transform board)
        {
            GemState gem = (GemState)MakeChild("gem" + gemType, Prefabs(board), typeof(GemState), true);
            gem.gameObject.AddComponent<Rigidbody2D>();
            gem.gameObject.AddComponent<BoxCollider2D>();
            gem.gemObject = new AxieGemObject(gemType, 0, 0);
            return gem.gameObject;
        }

        private static void MakeScrollParts(ScrollRect scrollRect, Transform owner)
        {
            scrollRect.viewport = (RectTransform)MakeChild("Viewport", scrollRect.transform, null, true);
            scrollRect.content = (RectTransform)MakeChild("Content", scrollRect.viewport, typeof(ContentSizeFitter), true).transform;
            MonoBehaviour controller = owner.gameObject.GetComponent<MonoBehaviour>();
            if (controller != null && scrollContentLayouts.TryGetValue(controller.GetType(), out Type layout))
                scrollRect.content.gameObject.AddComponent(layout);
        }

        /// <summary>
        /// Where the templates of an owner live: active themselves, as prefab assets are, so that
        /// their copies start active, under an inactive holder, so that they never run.
        /// </summary>
        private static Transform Prefabs(Transform owner)
        {
            return owner.Find("Prefabs") ?? MakeChild("Prefabs", owner, null, false).transform;
        }

        private static Component MakeChild(string name, Transform owner, Type componentType, bool active)
        {
            GameObject child = new GameObject(name);
            child.SetActive(active);
            child.transform.SetParent(owner, false);
            if (componentType == null)
                return child.transform;
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform))
                return child.transform;
            return child.AddComponent(componentType);
        }

        private static bool IsFilled(Type elementType)
        {
            return elementType == typeof(GameObject) || typeof(Component).IsAssignableFrom(elementType);
        }

        private static bool IsTemplate(string fieldName)
        {
            return fieldName.EndsWith("Prefab") || fieldName.EndsWith("Template") || prefabComponents.ContainsKey(fieldName);
        }

        /// <summary>
        /// A [Serializable] class of the game's own: a scene holds an instance of it even in a field
        /// hidden from the inspector.
        /// </summary>
        private static bool IsPlainSerializable(Type type)
        {
            return type.IsClass && type.Assembly == gameAssembly && !typeof(UnityEngine.Object).IsAssignableFrom(type)
                && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly
                        && !field.IsDefined(typeof(NonSerializedAttribute)) && (!field.IsDefined(typeof(HideInInspector)) || IsPlainSerializable(field.FieldType)))
                        yield return field;
                }
            }
        }
    }
}
