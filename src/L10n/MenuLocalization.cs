/*
 * Builds three string tables, English, Ukrainian and German, that map '$'-prefixed keys to display
 * text for the camp menu, hovers, messages, materials and furniture styles. The three tables use
 * the same keys in the same alphabetical order, and each hands its text to the localization object
 * held by Plugin under its language name. Register has to run before any of this text is
 * requested, because until then the keys have no translation to resolve to. WsLoc.T reads the text
 * back through the game's Localization instance. It returns the key itself when there is no
 * instance, the lookup throws, or the result is null or empty. A key added to one table belongs in
 * the other two, or that language shows the raw key.
 */
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;

namespace WanderersShelter.L10n
{
    /// <summary>EN/UK/DE tables for the camp menu and station hovers.</summary>
    internal static class MenuLocalization
    {
        /// <summary>
        /// Builds a new English dictionary each time it is called. The collection initializer calls
        /// Add for every pair, so a repeated key throws ArgumentException when the method runs, not
        /// when it compiles. Values holding {0}, {1} and so on are composite format strings. For
        /// example, $ws_m_camp_fmt filled with 3 and 5 reads "Camp: level 3/5", and
        /// $ws_m_placed_ownedmax filled with 1, 2 and 2 reads "Placed: 1/2, owned max: 2". The
        /// &lt;color&gt; and &lt;b&gt; tags are Unity rich-text markup, and the ✓ entries are plain
        /// characters inside the string.
        /// </summary>
        private static Dictionary<string, string> EnglishMap()
        {
            // The placeholder indexes set the argument count for each key. $ws_m_hover_mods uses
            // {0} through {6}, so it needs seven values. Under string.Format, an index with no
            // matching argument throws FormatException, and an argument with no index is silently
            // left out. $ws_m_hover_hints and $ws_m_hover_mods begin with a newline, so whatever
            // they are appended to ends on the line above them. Entries such as
            // $ws_m_owned_free_suffix and $ws_m_placed_fmt begin with a space so they can follow
            // other text directly.
            return new Dictionary<string, string>
            {
                { "$msg_ws_claimed", "Shelter claimed." },
                { "$ws_m_acc_chest_wardrobe", "Chest and wardrobe" },
                { "$ws_m_acc_coop", "Who in co-op may use it." },
                { "$ws_m_acc_owner", "Only the owner changes access." },
                { "$ws_m_access_owner_only", "Only the owner can build and pack." },
                { "$ws_m_bed_desc", "Sleep and respawn point." },
                { "$ws_m_bed_fmt", "Bed: {0} ({1}/{2})" },
                { "$ws_m_blackforge_desc", "Advanced forge for special metals." },
                { "$ws_m_blackforge_fmt", "Black forge: level {0} ({1}/{2} extensions)" },
                { "$ws_m_btn_add", "Add" },
                { "$ws_m_btn_close", "Close" },
                { "$ws_m_btn_close_e", "Close (E)" },
                { "$ws_m_btn_create", "Create" },
                { "$ws_m_btn_pack_q", "Pack camp (Q)" },
                { "$ws_m_btn_remove", "Remove" },
                { "$ws_m_built", "✓ built" },
                { "$ws_m_camp", "Camp" },
                { "$ws_m_camp_fmt", "Camp: level {0}/{1}" },
                { "$ws_m_camp_hover_fmt", "Wanderer camp (level {0}){1}" },
                { "$ws_m_camp_name", "Wanderer camp" },
                { "$ws_m_camplevel_fmt", "Camp level: {0}   Workbench: level {1}" },
                { "$ws_m_cauldron_fmt", "Cauldron: {0} ({1}/{2} extensions)" },
                { "$ws_m_cauldron_share", "Soup and stew over the fire. Shares the spot with the spit." },
                { "$ws_m_chest_desc", "Storage. Contents travel with the camp." },
                { "$ws_m_chest_fmt", "Chest: {0} ({1}/{2})" },
                { "$ws_m_decor_barrel", "Barrel" },
                { "$ws_m_decor_desc", "Decor: coziness and comfort." },
                { "$ws_m_decor_fmt", "Decor: {0}/{1}" },
                { "$ws_m_disable", "Disable" },
                { "$ws_m_disabled", "Disabled" },
                { "$ws_m_enable", "Enable" },
                { "$ws_m_enabled", "Enabled" },
                { "$ws_m_forge_desc", "Smelter and an anvil spot." },
                { "$ws_m_forge_fmt", "Forge: level {0} ({1}/{2} extensions)" },
                { "$ws_m_hover_hints", "\n[<color=yellow><b>E</b></color>] Camp menu  [<color=yellow><b>Shift+E</b></color>] Upgrade" },
                { "$ws_m_hover_menu", "Camp menu" },
                { "$ws_m_hover_mods", "\nWorkbench: {0}{1}  Forge: {2}  Chest: {3}  Bed: {4}\nDecor: {5}/{6}" },
                { "$ws_m_hover_upgrade", "Upgrade" },
                { "$ws_m_limit", "✓ limit (table/chair/bear — 1, rugs — 2)" },
                { "$ws_m_mat_blackmetal", "Blackmetal" },
                { "$ws_m_mat_bronze", "bronze" },
                { "$ws_m_mat_bronzenails", "bronze nails" },
                { "$ws_m_mat_coal", "coal" },
                { "$ws_m_mat_deerhide", "deer hide" },
                { "$ws_m_mat_finewood", "fine wood" },
                { "$ws_m_mat_flint", "flint" },
                { "$ws_m_mat_iron", "iron" },
                { "$ws_m_mat_ironnails", "iron nails" },
                { "$ws_m_mat_leatherscraps", "leather scraps" },
                { "$ws_m_mat_resin", "resin" },
                { "$ws_m_mat_roundwood", "round wood" },
                { "$ws_m_mat_sprucewood", "spruce wood" },
                { "$ws_m_mat_stone", "stone" },
                { "$ws_m_mat_wood", "wood" },
                { "$ws_m_max", "✓ max" },
                { "$ws_m_max2", "✓ max (2)" },
                { "$ws_m_max5", "✓ max (level 5)" },
                { "$ws_m_max7", "✓ max (level 7)" },
                { "$ws_m_mod_bed", "Bed" },
                { "$ws_m_mod_blackforge", "Black forge" },
                { "$ws_m_mod_cauldron", "Cauldron" },
                { "$ws_m_mod_chest", "Chest" },
                { "$ws_m_mod_decor", "Decor" },
                { "$ws_m_mod_forge", "Forge" },
                { "$ws_m_mod_spit", "Spit" },
                { "$ws_m_mod_wardrobe", "Wardrobe" },
                { "$ws_m_mod_workbench", "Workbench" },
                { "$ws_m_need_bed", "Build a bed first." },
                { "$ws_m_need_blackforge", "Build a black forge first." },
                { "$ws_m_need_cauldron", "Place a cauldron first (Build tab)." },
                { "$ws_m_need_chest", "Build a chest first." },
                { "$ws_m_need_forge", "Build a forge first." },
                { "$ws_m_need_wb", "Build a workbench first." },
                { "$ws_m_none", "none" },
                { "$ws_m_owned_free", "Owned — free." },
                { "$ws_m_owned_free_suffix", " (owned — free)" },
                { "$ws_m_packed", "Camp packed." },
                { "$ws_m_placed", "Placed: {0}/{1}" },
                { "$ws_m_placed_fmt", " (placed {0}/{1})" },
                { "$ws_m_placed_ownedmax", "Placed: {0}/{1}, owned max: {2}" },
                { "$ws_m_remove_bed", "Remove bed" },
                { "$ws_m_remove_chest", "Remove chest" },
                { "$ws_m_selected", "Selected:" },
                { "$ws_m_skin_ashen", "Ashen" },
                { "$ws_m_skin_bear", "Bear" },
                { "$ws_m_skin_chair", "Chair" },
                { "$ws_m_skin_deer", "Deer" },
                { "$ws_m_skin_drake", "Drake" },
                { "$ws_m_skin_grausten", "Grausten" },
                { "$ws_m_skin_hare", "Hare" },
                { "$ws_m_skin_lox", "Lox" },
                { "$ws_m_skin_plain", "Plain" },
                { "$ws_m_skin_reinforced", "Reinforced" },
                { "$ws_m_skin_straw", "Straw" },
                { "$ws_m_skin_table", "Table" },
                { "$ws_m_skin_wolf", "Wolf" },
                { "$ws_m_skin_wooden", "Wooden" },
                { "$ws_m_spit_desc", "Spit over the fire." },
                { "$ws_m_spit_share", "Once bought — yours forever. Shares the spot with the cauldron." },
                { "$ws_m_station_fmt", "Station level: {0} ({1}/{2} extensions)" },
                { "$ws_m_tab_access", "Access" },
                { "$ws_m_tab_access_sel", "[ ACCESS ]" },
                { "$ws_m_tab_build", "Build" },
                { "$ws_m_tab_build_sel", "[ BUILD ]" },
                { "$ws_m_tab_up", "Upgrade" },
                { "$ws_m_tab_up_sel", "[ UPGRADE ]" },
                { "$ws_m_title", "WANDERER CAMP" },
                { "$ws_m_up_bed", "Upgrade bed" },
                { "$ws_m_up_camp", "Upgrade camp" },
                { "$ws_m_up_cauldron", "Upgrade cauldron" },
                { "$ws_m_up_chest", "Upgrade chest" },
                { "$ws_m_up_forge", "Upgrade forge" },
                { "$ws_m_up_owned", "Upgrade (owned)" },
                { "$ws_m_up_wb", "Upgrade workbench" },
                { "$ws_m_wb_desc", "A real workbench: crafting and repairs." },
                { "$ws_m_wb_level_fmt", "Workbench: level {0} ({1}/{2} extensions)" },
                { "$ws_m_yes", "yes" }
            };
        }

        /// <summary>
        /// Ukrainian text under the same keys as the English table. Each value keeps the
        /// placeholder indexes of its English entry, but it may move them around the words. In
        /// $ws_m_cauldron_fmt, for instance, {1}/{2} sits after a label inside the parentheses
        /// rather than before a noun, and the values still land in the right slots. For example,
        /// $ws_m_chest_fmt filled with "є", 1 and 2 reads "Скриня: є (1/2)".
        /// </summary>
        private static Dictionary<string, string> UkrainianMap()
        {
            // The same duplicate-key rule applies here. Register calls this after the English
            // table is already added, so a repeated key here throws out of Register and leaves
            // English registered but neither Ukrainian nor German.
            return new Dictionary<string, string>
            {
                { "$msg_ws_claimed", "Табір забрано." },
                { "$ws_m_acc_chest_wardrobe", "Скриня і гардероб" },
                { "$ws_m_acc_coop", "Хто в коопі може користуватись." },
                { "$ws_m_acc_owner", "Тільки власник змінює доступи." },
                { "$ws_m_access_owner_only", "Будувати і згортати може тільки власник." },
                { "$ws_m_bed_desc", "Сон і точка відродження." },
                { "$ws_m_bed_fmt", "Ліжко: {0} ({1}/{2})" },
                { "$ws_m_blackforge_desc", "Просунута кузня для особливих металів." },
                { "$ws_m_blackforge_fmt", "Чорна кузня: рівень {0} (прибудов: {1}/{2})" },
                { "$ws_m_btn_add", "Додати" },
                { "$ws_m_btn_close", "Закрити" },
                { "$ws_m_btn_close_e", "Закрити (E)" },
                { "$ws_m_btn_create", "Створити" },
                { "$ws_m_btn_pack_q", "Згорнути табір (Q)" },
                { "$ws_m_btn_remove", "Прибрати" },
                { "$ws_m_built", "✓ збудовано" },
                { "$ws_m_camp", "Табір" },
                { "$ws_m_camp_fmt", "Табір: рівень {0}/{1}" },
                { "$ws_m_camp_hover_fmt", "Табір мандрівника (рівень {0}){1}" },
                { "$ws_m_camp_name", "Табір мандрівника" },
                { "$ws_m_camplevel_fmt", "Рівень табору: {0}   Верстак: рівень {1}" },
                { "$ws_m_cauldron_fmt", "Казан: {0} (прибудов: {1}/{2})" },
                { "$ws_m_cauldron_share", "Юшка і рагу над вогнем. Ділить місце з рожнями." },
                { "$ws_m_chest_desc", "Сховище. Вміст їде з табором." },
                { "$ws_m_chest_fmt", "Скриня: {0} ({1}/{2})" },
                { "$ws_m_decor_barrel", "Бочка" },
                { "$ws_m_decor_desc", "Декор: затишок і комфорт." },
                { "$ws_m_decor_fmt", "Декор: {0}/{1}" },
                { "$ws_m_disable", "Вимкнути" },
                { "$ws_m_disabled", "Вимкнено" },
                { "$ws_m_enable", "Увімкнути" },
                { "$ws_m_enabled", "Увімкнено" },
                { "$ws_m_forge_desc", "Плавильня і місце під наковальню." },
                { "$ws_m_forge_fmt", "Кузня: рівень {0} (прибудов: {1}/{2})" },
                { "$ws_m_hover_hints", "\n[<color=yellow><b>E</b></color>] Меню табору  [<color=yellow><b>Shift+E</b></color>] Покращити" },
                { "$ws_m_hover_menu", "Меню табору" },
                { "$ws_m_hover_mods", "\nВерстак: {0}{1}  Кузня: {2}  Скриня: {3}  Ліжко: {4}\nДекор: {5}/{6}" },
                { "$ws_m_hover_upgrade", "Покращити" },
                { "$ws_m_limit", "✓ ліміт (стіл/стілець/ведмідь — 1, шкури — 2)" },
                { "$ws_m_mat_blackmetal", "Чорнометал" },
                { "$ws_m_mat_bronze", "бронза" },
                { "$ws_m_mat_bronzenails", "бронзові цвяхи" },
                { "$ws_m_mat_coal", "вугілля" },
                { "$ws_m_mat_deerhide", "оленяча шкура" },
                { "$ws_m_mat_finewood", "цінна деревина" },
                { "$ws_m_mat_flint", "кремінь" },
                { "$ws_m_mat_iron", "залізо" },
                { "$ws_m_mat_ironnails", "залізні цвяхи" },
                { "$ws_m_mat_leatherscraps", "обривки шкіри" },
                { "$ws_m_mat_resin", "живиця" },
                { "$ws_m_mat_roundwood", "кругляк" },
                { "$ws_m_mat_sprucewood", "смерекова деревина" },
                { "$ws_m_mat_stone", "камінь" },
                { "$ws_m_mat_wood", "деревина" },
                { "$ws_m_max", "✓ максимум" },
                { "$ws_m_max2", "✓ максимум (2)" },
                { "$ws_m_max5", "✓ максимум (рівень 5)" },
                { "$ws_m_max7", "✓ максимум (рівень 7)" },
                { "$ws_m_mod_bed", "Ліжко" },
                { "$ws_m_mod_blackforge", "Чорна кузня" },
                { "$ws_m_mod_cauldron", "Казан" },
                { "$ws_m_mod_chest", "Скриня" },
                { "$ws_m_mod_decor", "Декор" },
                { "$ws_m_mod_forge", "Кузня" },
                { "$ws_m_mod_spit", "Рожни" },
                { "$ws_m_mod_wardrobe", "Гардероб" },
                { "$ws_m_mod_workbench", "Верстак" },
                { "$ws_m_need_bed", "Спочатку збудуй ліжко." },
                { "$ws_m_need_blackforge", "Спочатку збудуй чорну кузню." },
                { "$ws_m_need_cauldron", "Спочатку постав казан (розділ Будівництво)." },
                { "$ws_m_need_chest", "Спочатку збудуй скриню." },
                { "$ws_m_need_forge", "Спочатку збудуй кузню." },
                { "$ws_m_need_wb", "Спочатку збудуй верстак." },
                { "$ws_m_none", "нема" },
                { "$ws_m_owned_free", "Куплено — безкоштовно." },
                { "$ws_m_owned_free_suffix", " (куплено — безкоштовно)" },
                { "$ws_m_packed", "Табір згорнуто." },
                { "$ws_m_placed", "Стоїть: {0}/{1}" },
                { "$ws_m_placed_fmt", " (стоїть {0}/{1})" },
                { "$ws_m_placed_ownedmax", "Стоїть: {0}/{1}, куплено макс: {2}" },
                { "$ws_m_remove_bed", "Прибрати ліжко" },
                { "$ws_m_remove_chest", "Прибрати скриню" },
                { "$ws_m_selected", "Обрано: " },
                { "$ws_m_skin_ashen", "Ясеневе" },
                { "$ws_m_skin_bear", "Ведмідь" },
                { "$ws_m_skin_chair", "Стілець" },
                { "$ws_m_skin_deer", "Олень" },
                { "$ws_m_skin_drake", "Драконяче" },
                { "$ws_m_skin_grausten", "Граустен" },
                { "$ws_m_skin_hare", "Заєць" },
                { "$ws_m_skin_lox", "Локс" },
                { "$ws_m_skin_plain", "Звичайне" },
                { "$ws_m_skin_reinforced", "Укріплена" },
                { "$ws_m_skin_straw", "Солома" },
                { "$ws_m_skin_table", "Стіл" },
                { "$ws_m_skin_wolf", "Вовк" },
                { "$ws_m_skin_wooden", "Дерев'яна" },
                { "$ws_m_spit_desc", "Рожни над вогнем." },
                { "$ws_m_spit_share", "Раз куплений — твій назавжди. Ділить місце з казаном." },
                { "$ws_m_station_fmt", "Рівень станції: {0} (прибудов: {1}/{2})" },
                { "$ws_m_tab_access", "Доступи" },
                { "$ws_m_tab_access_sel", "[ ДОСТУПИ ]" },
                { "$ws_m_tab_build", "Будівництво" },
                { "$ws_m_tab_build_sel", "[ БУДІВНИЦТВО ]" },
                { "$ws_m_tab_up", "Поліпшення" },
                { "$ws_m_tab_up_sel", "[ ПОЛІПШЕННЯ ]" },
                { "$ws_m_title", "ТАБІР МАНДРІВНИКА" },
                { "$ws_m_up_bed", "Покращити ліжко" },
                { "$ws_m_up_camp", "Покращити табір" },
                { "$ws_m_up_cauldron", "Покращити казан" },
                { "$ws_m_up_chest", "Покращити скриню" },
                { "$ws_m_up_forge", "Покращити кузню" },
                { "$ws_m_up_owned", "Покращити (куплено)" },
                { "$ws_m_up_wb", "Покращити верстак" },
                { "$ws_m_wb_desc", "Справжній верстак: крафт і ремонт." },
                { "$ws_m_wb_level_fmt", "Верстак: рівень {0} (прибудов: {1}/{2})" },
                { "$ws_m_yes", "є" }
            };
        }

        /// <summary>
        /// German text under the same keys and placeholder indexes as the English table. For
        /// example, $ws_m_placed_fmt filled with 2 and 3 gives " (Steht 2/3)", keeping the leading
        /// space of the English form. $ws_m_blackforge_fmt with 4, 1 and 3 gives "Schwarzschmiede:
        /// Stufe 4 (Erweiterungen: 1/3)". The hover hints keep the same E and Shift+E rich-text
        /// markup as the other two languages, so only the words around the key labels change.
        /// </summary>
        private static Dictionary<string, string> GermanMap()
        {
            // This is the last table Register builds. An exception thrown while it is constructed
            // leaves English and Ukrainian already added and only German missing.
            return new Dictionary<string, string>
            {
                { "$msg_ws_claimed", "Lager übernommen." },
                { "$ws_m_acc_chest_wardrobe", "Truhe und Kleiderschrank" },
                { "$ws_m_acc_coop", "Wer im Koop es benutzen darf." },
                { "$ws_m_acc_owner", "Nur der Besitzer ändert den Zugang." },
                { "$ws_m_access_owner_only", "Nur der Besitzer kann bauen und abbauen." },
                { "$ws_m_bed_desc", "Schlaf und Spawnpunkt." },
                { "$ws_m_bed_fmt", "Bett: {0} ({1}/{2})" },
                { "$ws_m_blackforge_desc", "Fortschrittliche Schmiede für besondere Metalle." },
                { "$ws_m_blackforge_fmt", "Schwarzschmiede: Stufe {0} (Erweiterungen: {1}/{2})" },
                { "$ws_m_btn_add", "Hinzufügen" },
                { "$ws_m_btn_close", "Schließen" },
                { "$ws_m_btn_close_e", "Schließen (E)" },
                { "$ws_m_btn_create", "Erstellen" },
                { "$ws_m_btn_pack_q", "Lager abbauen (Q)" },
                { "$ws_m_btn_remove", "Entfernen" },
                { "$ws_m_built", "✓ gebaut" },
                { "$ws_m_camp", "Lager" },
                { "$ws_m_camp_fmt", "Lager: Stufe {0}/{1}" },
                { "$ws_m_camp_hover_fmt", "Lager des Wanderers (Stufe {0}){1}" },
                { "$ws_m_camp_name", "Lager des Wanderers" },
                { "$ws_m_camplevel_fmt", "Lagerstufe: {0}   Werkbank: Stufe {1}" },
                { "$ws_m_cauldron_fmt", "Kessel: {0} (Erweiterungen: {1}/{2})" },
                { "$ws_m_cauldron_share", "Suppe und Eintopf über dem Feuer. Teilt sich den Platz mit dem Spieß." },
                { "$ws_m_chest_desc", "Lagertruhe. Inhalt reist mit dem Lager mit." },
                { "$ws_m_chest_fmt", "Truhe: {0} ({1}/{2})" },
                { "$ws_m_decor_barrel", "Fass" },
                { "$ws_m_decor_desc", "Deko: Gemütlichkeit und Komfort." },
                { "$ws_m_decor_fmt", "Deko: {0}/{1}" },
                { "$ws_m_disable", "Deaktivieren" },
                { "$ws_m_disabled", "Deaktiviert" },
                { "$ws_m_enable", "Aktivieren" },
                { "$ws_m_enabled", "Aktiviert" },
                { "$ws_m_forge_desc", "Schmelze und Platz für den Amboss." },
                { "$ws_m_forge_fmt", "Schmiede: Stufe {0} (Erweiterungen: {1}/{2})" },
                { "$ws_m_hover_hints", "\n[<color=yellow><b>E</b></color>] Lagermenü  [<color=yellow><b>Shift+E</b></color>] Verbessern" },
                { "$ws_m_hover_menu", "Lagermenü" },
                { "$ws_m_hover_mods", "\nWerkbank: {0}{1}  Schmiede: {2}  Truhe: {3}  Bett: {4}\nDeko: {5}/{6}" },
                { "$ws_m_hover_upgrade", "Verbessern" },
                { "$ws_m_limit", "✓ Limit (Tisch/Stuhl/Bär — 1, Felle — 2)" },
                { "$ws_m_mat_blackmetal", "Schwarzmetall" },
                { "$ws_m_mat_bronze", "Bronze" },
                { "$ws_m_mat_bronzenails", "Bronzenägel" },
                { "$ws_m_mat_coal", "Kohle" },
                { "$ws_m_mat_deerhide", "Hirschhaut" },
                { "$ws_m_mat_finewood", "Edelholz" },
                { "$ws_m_mat_flint", "Feuerstein" },
                { "$ws_m_mat_iron", "Eisen" },
                { "$ws_m_mat_ironnails", "Eisennägel" },
                { "$ws_m_mat_leatherscraps", "Lederreste" },
                { "$ws_m_mat_resin", "Harz" },
                { "$ws_m_mat_roundwood", "Rundholz" },
                { "$ws_m_mat_sprucewood", "Fichtenholz" },
                { "$ws_m_mat_stone", "Stein" },
                { "$ws_m_mat_wood", "Holz" },
                { "$ws_m_max", "✓ maximal" },
                { "$ws_m_max2", "✓ maximal (2)" },
                { "$ws_m_max5", "✓ maximal (Stufe 5)" },
                { "$ws_m_max7", "✓ maximal (Stufe 7)" },
                { "$ws_m_mod_bed", "Bett" },
                { "$ws_m_mod_blackforge", "Schwarzschmiede" },
                { "$ws_m_mod_cauldron", "Kessel" },
                { "$ws_m_mod_chest", "Truhe" },
                { "$ws_m_mod_decor", "Deko" },
                { "$ws_m_mod_forge", "Schmiede" },
                { "$ws_m_mod_spit", "Spieß" },
                { "$ws_m_mod_wardrobe", "Kleiderschrank" },
                { "$ws_m_mod_workbench", "Werkbank" },
                { "$ws_m_need_bed", "Bau zuerst ein Bett." },
                { "$ws_m_need_blackforge", "Bau zuerst eine Schwarzschmiede." },
                { "$ws_m_need_cauldron", "Stell zuerst einen Kessel auf (Reiter Bauen)." },
                { "$ws_m_need_chest", "Bau zuerst eine Truhe." },
                { "$ws_m_need_forge", "Bau zuerst eine Schmiede." },
                { "$ws_m_need_wb", "Bau zuerst eine Werkbank." },
                { "$ws_m_none", "keine" },
                { "$ws_m_owned_free", "Gekauft — kostenlos." },
                { "$ws_m_owned_free_suffix", " (gekauft — kostenlos)" },
                { "$ws_m_packed", "Lager abgebaut." },
                { "$ws_m_placed", "Steht: {0}/{1}" },
                { "$ws_m_placed_fmt", " (Steht {0}/{1})" },
                { "$ws_m_placed_ownedmax", "Steht: {0}/{1}, gekauft max: {2}" },
                { "$ws_m_remove_bed", "Bett entfernen" },
                { "$ws_m_remove_chest", "Truhe entfernen" },
                { "$ws_m_selected", "Gewählt:  " },
                { "$ws_m_skin_ashen", "Eschen-" },
                { "$ws_m_skin_bear", "Bär" },
                { "$ws_m_skin_chair", "Stuhl" },
                { "$ws_m_skin_deer", "Hirsch" },
                { "$ws_m_skin_drake", "Drachen-" },
                { "$ws_m_skin_grausten", "Grausten" },
                { "$ws_m_skin_hare", "Hase" },
                { "$ws_m_skin_lox", "Lox" },
                { "$ws_m_skin_plain", "Schlicht" },
                { "$ws_m_skin_reinforced", "Verstärkt" },
                { "$ws_m_skin_straw", "Stroh" },
                { "$ws_m_skin_table", "Tisch" },
                { "$ws_m_skin_wolf", "Wolf" },
                { "$ws_m_skin_wooden", "Hölzern" },
                { "$ws_m_spit_desc", "Spieß über dem Feuer." },
                { "$ws_m_spit_share", "Einmal gekauft — gehört dir für immer. Teilt sich den Platz mit dem Kessel." },
                { "$ws_m_station_fmt", "Stationsstufe: {0} (Erweiterungen: {1}/{2})" },
                { "$ws_m_tab_access", "Zugang" },
                { "$ws_m_tab_access_sel", "[ ZUGANG ]" },
                { "$ws_m_tab_build", "Bauen" },
                { "$ws_m_tab_build_sel", "[ BAUEN ]" },
                { "$ws_m_tab_up", "Verbessern" },
                { "$ws_m_tab_up_sel", "[ VERBESSERN ]" },
                { "$ws_m_title", "LAGER DES WANDERERS" },
                { "$ws_m_up_bed", "Bett verbessern" },
                { "$ws_m_up_camp", "Lager verbessern" },
                { "$ws_m_up_cauldron", "Kessel verbessern" },
                { "$ws_m_up_chest", "Truhe verbessern" },
                { "$ws_m_up_forge", "Schmiede verbessern" },
                { "$ws_m_up_owned", "Verbessern (gekauft)" },
                { "$ws_m_up_wb", "Werkbank verbessern" },
                { "$ws_m_wb_desc", "Eine echte Werkbank: Herstellen und Reparieren." },
                { "$ws_m_wb_level_fmt", "Werkbank: Stufe {0} (Erweiterungen: {1}/{2})" },
                { "$ws_m_yes", "ja" }
            };
        }

        /// <summary>Adds the tables to all three languages.</summary>
        public static void Register()
        {
            // Plugin.Localization is read once and reused for all three AddTranslation calls, so
            // every table goes to the same localization object.
            var loc = Plugin.Localization;
            // AddTranslation takes the language name by ref, and a ref argument has to be a
            // variable, not a literal. That is why this one local is reassigned before each call.
            string lang;

            // The language strings have to match the names the localization system uses for its
            // languages. A table stored under a name that never matches is never shown.
            lang = "English";
            // The English table is added first. Text still falls back to the raw key in any
            // language that has no entry for it.
            loc.AddTranslation(ref lang, EnglishMap());

            // Ukrainian is added second, so it depends on EnglishMap having run without an
            // exception in the line above.
            lang = "Ukrainian";
            // UkrainianMap builds its dictionary at this call, so nothing is allocated for
            // Ukrainian unless Register reaches this point.
            loc.AddTranslation(ref lang, UkrainianMap());

            // German is added last, after both other languages have been handed over.
            lang = "German";
            // If GermanMap or this call throws, the exception leaves Register with the first two
            // languages already added.
            loc.AddTranslation(ref lang, GermanMap());
        }
    }

    /// <summary>Tiny static helper for building hover text from the tables.</summary>
    internal static class WsLoc
    {
        /// <summary>
        /// Returns the translated text for key through the game's Localization instance. It returns
        /// key unchanged when there is no instance, the call throws, or the text comes back null or
        /// empty. The result is never null unless key itself is null. For example, T("$ws_m_camp")
        /// gives "Camp" once the English table is active, but "$ws_m_camp" when called while
        /// Localization.instance is still null.
        /// </summary>
        public static string T(string key)
        {
            // Falls back to the key itself when the lookup yields nothing
            // (e.g. before translations are loaded).
            try
            {
                // The instance is read inside the try block. An exception raised while getting it
                // is swallowed like any other and ends in the key being returned.
                Localization inst = Localization.instance;
                // A null instance skips the lookup and falls through to the final return of the
                // key.
                if (inst != null)
                {
                    // The key is passed as is, with its '$' prefix, in the same form used as the
                    // dictionary keys in the tables above.
                    string s = inst.Localize(key);
                    // Only a null or empty string sends control to the fallback. Any other text,
                    // including a string of only spaces, is returned as the translation.
                    if (!string.IsNullOrEmpty(s))
                        return s;
                }
            }
            catch
            {
            }
            // Reached on a null instance, a null or empty result, or any caught exception. The
            // empty catch reports nothing, so a lookup that fails shows up only as the raw key in
            // the displayed text.
            return key;
        }
    }
}
