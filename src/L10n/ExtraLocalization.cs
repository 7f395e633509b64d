/*
 * Adds translated texts for the shelter's kit item, its deploy status effect and its chat messages
 * to Jotunn's localization, one language at a time. Register is the single entry point and calls
 * one private method per language. Each of those builds string-keyed maps and hands them, with a
 * language name, to AddKit, which passes them to Plugin.Localization.AddTranslation. Every
 * language gets two maps: the first has twelve keys for the kit, the deploy effect and raising or
 * packing the camp, and the second has twenty-two keys for building, upgrades, access, server
 * replies and cooking. No key appears in both maps, and every language uses the same set of keys.
 * The only shared state is the localization object reached through Plugin, so that object must be
 * set before Register runs.
 */
using System.Collections.Generic;
using Jotunn.Entities;

namespace WanderersShelter.L10n
{
    /// <summary>
    /// Static class with no fields, so nothing is cached between calls and every map is built fresh
    /// each time a Register method runs.
    /// </summary>
    internal static class ExtraLocalization
    {
        /// <summary>
        /// Each of the eight calls below registers one language, except RegisterPortuguese, which
        /// registers two names. No two of these methods use the same language name, so the order of
        /// the calls does not change which text any language gets. If Plugin.Localization is null
        /// when this runs, the first AddKit throws a NullReferenceException and none of the later
        /// languages is registered.
        /// </summary>
        public static void Register()
        {
            RegisterGerman();
            RegisterFrench();
            RegisterSpanish();
            RegisterRussian();
            RegisterPortuguese();
            RegisterPolish();
            RegisterChinese();
            // To add a language, write one more method with the same keys and call it here. A key
            // left out of a language's maps gets no text from this class in that language.
            RegisterTurkish();
        }

        /// <summary>
        /// Lets callers pass a string literal. AddTranslation takes the language by ref, and a
        /// literal cannot be passed by ref, so the parameter lang serves as the variable. Any
        /// change the callee makes to it through ref stays inside this method and never reaches the
        /// caller.
        /// </summary>
        private static void AddKit(string lang, Dictionary<string, string> map)
        {
            // The map is passed on as is: AddKit does not check for a null or empty map and does
            // not catch anything the call throws. For each language name it is called twice, and
            // the two maps have no key in common, so the second never gives a second value to a
            // key from the first.
            Plugin.Localization.AddTranslation(ref lang, map);
        }

        /// <summary>
        /// German texts. The language name is the string the localization matches on, so it has to
        /// be spelled exactly as the game names that language.
        /// </summary>
        private static void RegisterGerman()
        {
            // First German map, with twelve keys. The $item_ keys name and describe the kit, the
            // $se_ keys label the deploy status effect and its tooltip, and the $msg_ keys cover
            // raising, cooldown, packing and the three refusals to pack. The description writes Q
            // and F5: ws_tent pack as plain text, so changing the pack key or that command means
            // editing this string in every language.
            AddKit("German", new Dictionary<string, string> {
                {"$item_ws_tentkit", "Wanderer-Zeltset"},
                {"$item_ws_tentkit_desc", "Stangen und Plane für eine kalte Nacht. Trinken, um das Lager aufzuschlagen. Abbauen: Q (oder F5: ws_tent pack)."},
                {"$se_ws_deploy", "Lager aufschlagen"},
                {"$se_ws_deploy_tooltip", "Unterstand wird errichtet."},
                {"$msg_ws_tent_raised", "Ein Wanderer-Unterstand gegen den Wind."},
                {"$msg_ws_tent_active", "Dein Lager steht bereits. Drücke Q, um es zuerst abzubauen. Set zurückgegeben."},
                {"$msg_ws_tent_cooldown", "Geduld... das Lager wird noch errichtet."},
                {"$msg_ws_tent_packed", "Lager abgebaut. Das Set ist wieder bei dir."},
                {"$msg_ws_tent_nothing", "Kein errichtetes Lager zum Abbauen."},
                {"$msg_ws_pack_denied", "Nur der Besitzer kann das Lager abbauen."},
                {"$msg_ws_pack_unsafe", "Lagerstatus unlesbar. Abbau abgebrochen, nichts berührt."},
                {"$msg_ws_pack_sleeping", "Jemand schläft im Lagerbett. Baue später ab."}
            });
            // Second German map, with twenty-two keys: parts built for the camp, level and decor
            // limits, required stations, ownership and access, server replies, and the fire slot
            // shared by spits and cauldron. The limit of two spits in $msg_ws_cook_max is written
            // into the text rather than read from any setting, so it must be edited by hand in
            // each language if the limit changes.
            AddKit("German", new Dictionary<string, string> {
                {"$msg_ws_mod_built", "Für das Lager gebaut."},
                {"$msg_ws_mod_exists", "Bereits in diesem Lager gebaut."},
                {"$msg_ws_mod_missing", "Ressourcen fehlen"},
                {"$msg_ws_need_custom", "Benötigt das benutzerdefinierte Zelt (Bundle fehlt?)."},
                {"$msg_ws_pack_storage", "Leere zuerst die Lagertruhe."},
                {"$msg_ws_upgraded", "Lager verbessert."},
                {"$msg_ws_level_max", "Lager bereits auf Höchststufe."},
                {"$msg_ws_decor_cap", "Genug Deko: verbessere das Lager für mehr."},
                {"$msg_ws_need_bench", "Baue zuerst die Werkbank."},
                {"$msg_ws_need_forge", "Baue zuerst die Schmiede."},
                {"$msg_ws_chest_spilled", "Keine Truhe im Lager: Inhalte in deinen Rucksack gelegt."},
                {"$msg_ws_not_owner", "Das ist ein fremdes Lager."},
                {"$msg_ws_rpc_denied", "Server hat die Aktion abgelehnt. Ressourcen erstattet."},
                {"$msg_ws_rpc_timeout", "Server antwortet nicht. Ressourcen erstattet, prüfe das Lager."},
                {"$msg_ws_acc_denied", "Der Besitzer hat den Zugang geschlossen."},
                {"$msg_ws_acc_set", "Zugang aktualisiert."},
                {"$msg_ws_decor_removed", "Deko entfernt."},
                {"$msg_ws_cook_max", "Spieße maximal (2)."},
                {"$msg_ws_slot_busy_cook", "Die Feuerstelle ist vom Kessel belegt. Entferne ihn, um Spieße zu setzen."},
                {"$msg_ws_slot_busy_cauldron", "Die Feuerstelle ist von Spießen belegt. Entferne sie, um den Kessel zu setzen."},
                {"$msg_ws_need_cauldron", "Setze zuerst den Kessel."},
                {"$msg_ws_need_blackforge", "Baue zuerst die Schwarzschmiede."}
            });
        }

        /// <summary>
        /// French follows the German layout key for key. Keeping every language's maps in the same
        /// order makes a missing or misspelled key easier to spot when comparing the methods side
        /// by side.
        /// </summary>
        private static void RegisterFrench()
        {
            // A collection initializer only rejects a key repeated within one map, and it does so
            // with an ArgumentException at run time. A misspelled key is accepted silently, so
            // typos show up only by comparing with the other languages.
            AddKit("French", new Dictionary<string, string> {
                {"$item_ws_tentkit", "Kit de tente du voyageur"},
                {"$item_ws_tentkit_desc", "Perches et toile pour une nuit froide. Bois pour établir le camp. Replier : Q (ou F5 : ws_tent pack)."},
                {"$se_ws_deploy", "Installation du camp"},
                {"$se_ws_deploy_tooltip", "Abri en cours."},
                {"$msg_ws_tent_raised", "Un abri de voyageur contre le vent."},
                {"$msg_ws_tent_active", "Ton camp est déjà installé. Appuie sur Q pour le replier d'abord. Kit rendu."},
                {"$msg_ws_tent_cooldown", "Patience... le camp est en cours d'installation."},
                {"$msg_ws_tent_packed", "Camp replié. Le kit est de retour."},
                {"$msg_ws_tent_nothing", "Aucun camp installé à replier."},
                {"$msg_ws_pack_denied", "Seul le propriétaire peut replier le camp."},
                {"$msg_ws_pack_unsafe", "État du camp illisible. Repli annulé, rien touché."},
                {"$msg_ws_pack_sleeping", "Quelqu'un dort dans le lit du camp. Replie plus tard."}
            });
            // Second French map, registered after the first under the same language name. Together
            // the two make up the full French set.
            AddKit("French", new Dictionary<string, string> {
                {"$msg_ws_mod_built", "Construit pour l'abri."},
                {"$msg_ws_mod_exists", "Déjà construit dans cet abri."},
                {"$msg_ws_mod_missing", "Ressources manquantes"},
                {"$msg_ws_need_custom", "Tente personnalisée requise (bundle manquant ?)."},
                {"$msg_ws_pack_storage", "Vide d'abord le coffre de l'abri."},
                {"$msg_ws_upgraded", "Abri amélioré."},
                {"$msg_ws_level_max", "Abri déjà au niveau max."},
                {"$msg_ws_decor_cap", "Assez de déco : améliore l'abri pour plus."},
                {"$msg_ws_need_bench", "Construis d'abord l'établi."},
                {"$msg_ws_need_forge", "Construis d'abord la forge."},
                {"$msg_ws_chest_spilled", "Pas de coffre dans le camp : contenu déplacé dans ton sac."},
                {"$msg_ws_not_owner", "C'est l'abri de quelqu'un d'autre."},
                {"$msg_ws_rpc_denied", "Serveur a refusé l'action. Ressources remboursées."},
                {"$msg_ws_rpc_timeout", "Serveur sans réponse. Ressources remboursées, vérifie le camp."},
                {"$msg_ws_acc_denied", "Le propriétaire a fermé l'accès."},
                {"$msg_ws_acc_set", "Accès mis à jour."},
                {"$msg_ws_decor_removed", "Déco retirée."},
                {"$msg_ws_cook_max", "Broches au max (2)."},
                {"$msg_ws_slot_busy_cook", "Le feu est pris par le chaudron. Retire-le pour poser des broches."},
                {"$msg_ws_slot_busy_cauldron", "Le feu est pris par les broches. Retire-les pour poser le chaudron."},
                {"$msg_ws_need_cauldron", "Pose d'abord le chaudron."},
                {"$msg_ws_need_blackforge", "Construis d'abord la forge noire."}
            });
        }

        /// <summary>
        /// Spanish texts. As in every language, only the values change: the $-prefixed keys must
        /// match the German ones character for character.
        /// </summary>
        private static void RegisterSpanish()
        {
            // The Spanish description adds "pulsa" before Q. The wording may vary between
            // languages, but the key and the literal Q and ws_tent pack stay the same.
            AddKit("Spanish", new Dictionary<string, string> {
                {"$item_ws_tentkit", "Kit de tienda del viajero"},
                {"$item_ws_tentkit_desc", "Postes y lona para una noche fría. Bebe para acampar. Recoger: pulsa Q (o F5: ws_tent pack)."},
                {"$se_ws_deploy", "Acampando"},
                {"$se_ws_deploy_tooltip", "Levantando el refugio."},
                {"$msg_ws_tent_raised", "Un refugio de viajero contra el viento."},
                {"$msg_ws_tent_active", "Tu campamento ya está montado. Pulsa Q para recogerlo primero. Kit devuelto."},
                {"$msg_ws_tent_cooldown", "Tranquilo... el campamento aún se está montando."},
                {"$msg_ws_tent_packed", "Campamento recogido. El kit vuelve contigo."},
                {"$msg_ws_tent_nothing", "No hay campamento montado para recoger."},
                {"$msg_ws_pack_denied", "Solo el dueño puede recoger el campamento."},
                {"$msg_ws_pack_unsafe", "Estado ilegible. Recogida cancelada, nada tocado."},
                {"$msg_ws_pack_sleeping", "Alguien duerme en la cama. Recoge más tarde."}
            });
            // Second Spanish map. $msg_ws_rpc_denied and $msg_ws_rpc_timeout only tell the player
            // that resources were returned; these strings carry out no refund themselves.
            AddKit("Spanish", new Dictionary<string, string> {
                {"$msg_ws_mod_built", "Construido para el refugio."},
                {"$msg_ws_mod_exists", "Ya construido en este refugio."},
                {"$msg_ws_mod_missing", "Faltan recursos"},
                {"$msg_ws_need_custom", "Se necesita la tienda personalizada (¿falta el bundle?)."},
                {"$msg_ws_pack_storage", "Vacía primero el cofre del refugio."},
                {"$msg_ws_upgraded", "Refugio mejorado."},
                {"$msg_ws_level_max", "Refugio ya al nivel máximo."},
                {"$msg_ws_decor_cap", "Suficiente decoración: mejora el refugio."},
                {"$msg_ws_need_bench", "Construye primero el banco de trabajo."},
                {"$msg_ws_need_forge", "Construye primero la forja."},
                {"$msg_ws_chest_spilled", "Sin cofre en el campamento: contenido movido a tu mochila."},
                {"$msg_ws_not_owner", "Este es el refugio de otro."},
                {"$msg_ws_rpc_denied", "El servidor rechazó la acción. Recursos devueltos."},
                {"$msg_ws_rpc_timeout", "El servidor no responde. Recursos devueltos, revisa el campamento."},
                {"$msg_ws_acc_denied", "El dueño cerró el acceso."},
                {"$msg_ws_acc_set", "Acceso actualizado."},
                {"$msg_ws_decor_removed", "Decoración retirada."},
                {"$msg_ws_cook_max", "Pinchos al máximo (2)."},
                {"$msg_ws_slot_busy_cook", "El fuego está ocupado por el caldero. Quítalo para poner pinchos."},
                {"$msg_ws_slot_busy_cauldron", "El fuego está ocupado por los pinchos. Quítalos para poner el caldero."},
                {"$msg_ws_need_cauldron", "Coloca primero el caldero."},
                {"$msg_ws_need_blackforge", "Construye primero la forja negra."}
            });
        }

        /// <summary>
        /// Russian texts are written in Cyrillic directly in the source. The file must stay saved
        /// in an encoding that keeps them, such as UTF-8, or these strings and the other non-ASCII
        /// ones would be garbled.
        /// </summary>
        private static void RegisterRussian()
        {
            // First Russian map. The description writes "F5 ->" where other languages put a colon
            // before ws_tent pack; this is only text and changes no behaviour.
            AddKit("Russian", new Dictionary<string, string> {
                {"$item_ws_tentkit", "Набор палатки странника"},
                {"$item_ws_tentkit_desc", "Жерди и полотно на одну холодную ночь. Выпей, чтобы разбить лагерь. Свернуть: Q (или F5 -> ws_tent pack)."},
                {"$se_ws_deploy", "Разбивка лагеря"},
                {"$se_ws_deploy_tooltip", "Ставим укрытие."},
                {"$msg_ws_tent_raised", "Укрытие странника от ветра."},
                {"$msg_ws_tent_active", "Лагерь уже разбит. Нажми Q, чтобы свернуть. Набор возвращён."},
                {"$msg_ws_tent_cooldown", "Погоди... лагерь ещё разбивается."},
                {"$msg_ws_tent_packed", "Лагерь свёрнут. Набор снова у тебя."},
                {"$msg_ws_tent_nothing", "Нет разбитого лагеря для сворачивания."},
                {"$msg_ws_pack_denied", "Свернуть лагерь может только владелец."},
                {"$msg_ws_pack_unsafe", "Состояние лагеря не читается. Сворачивание отменено, ничего не тронуто."},
                {"$msg_ws_pack_sleeping", "Кто-то спит на кровати лагеря. Сверни позже."}
            });
            // Second Russian map. No value in this class contains a $ token or a {0}-style
            // placeholder, so each string is shown as written, with nothing filled in.
            AddKit("Russian", new Dictionary<string, string> {
                {"$msg_ws_mod_built", "Построено для лагеря."},
                {"$msg_ws_mod_exists", "Уже построено в этом лагере."},
                {"$msg_ws_mod_missing", "Не хватает ресурсов"},
                {"$msg_ws_need_custom", "Нужна кастомная палатка (нет бандла?)."},
                {"$msg_ws_pack_storage", "Сначала опустоши сундук лагеря."},
                {"$msg_ws_upgraded", "Лагерь улучшен."},
                {"$msg_ws_level_max", "Лагерь уже максимального уровня."},
                {"$msg_ws_decor_cap", "Декора достаточно: улучши лагерь."},
                {"$msg_ws_need_bench", "Сначала построй верстак."},
                {"$msg_ws_need_forge", "Сначала построй кузню."},
                {"$msg_ws_chest_spilled", "В восстановленном лагере нет сундука: вещи переложены в рюкзак."},
                {"$msg_ws_not_owner", "Это чужой лагерь."},
                {"$msg_ws_rpc_denied", "Сервер отклонил действие. Ресурсы возвращены."},
                {"$msg_ws_rpc_timeout", "Сервер не ответил. Ресурсы возвращены, проверь лагерь."},
                {"$msg_ws_acc_denied", "Владелец лагеря закрыл доступ."},
                {"$msg_ws_acc_set", "Доступ обновлён."},
                {"$msg_ws_decor_removed", "Декор убран."},
                {"$msg_ws_cook_max", "Рожнов максимум (2)."},
                {"$msg_ws_slot_busy_cook", "Место над огнём занято казаном. Убери его, чтобы поставить рожны."},
                {"$msg_ws_slot_busy_cauldron", "Место над огнём занято рожнами. Убери их, чтобы поставить казан."},
                {"$msg_ws_need_cauldron", "Сначала поставь казан."},
                {"$msg_ws_need_blackforge", "Сначала построй чёрную кузню."}
            });
        }

        /// <summary>
        /// Portuguese builds each map once in a local variable and registers it under both
        /// Portuguese_Brazilian and Portuguese_European, so the two variants get identical text.
        /// </summary>
        private static void RegisterPortuguese()
        {
            // Same string set for both Brazilian and European codes.
            var tent = new Dictionary<string, string> {
                {"$item_ws_tentkit", "Kit de barraca do viajante"},
                {"$item_ws_tentkit_desc", "Estacas e lona para uma noite fria. Beba para acampar. Recolher: Q (ou F5: ws_tent pack)."},
                {"$se_ws_deploy", "Montando acampamento"},
                {"$se_ws_deploy_tooltip", "Erguendo o abrigo."},
                {"$msg_ws_tent_raised", "Um abrigo de viajante contra o vento."},
                {"$msg_ws_tent_active", "Seu acampamento já está montado. Pressione Q para recolher primeiro. Kit devolvido."},
                {"$msg_ws_tent_cooldown", "Calma... o acampamento ainda está sendo montado."},
                {"$msg_ws_tent_packed", "Acampamento recolhido. O kit está de volta."},
                {"$msg_ws_tent_nothing", "Nenhum acampamento montado para recolher."},
                {"$msg_ws_pack_denied", "Só o dono pode recolher o acampamento."},
                {"$msg_ws_pack_unsafe", "Estado ilegível. Recolhimento cancelado, nada tocado."},
                {"$msg_ws_pack_sleeping", "Alguém dorme na cama. Recolha depois."}
            };
            // Both calls receive the same dictionary object; this method makes no second copy. To
            // give the two variants different wording, each one needs its own map.
            AddKit("Portuguese_Brazilian", tent);
            AddKit("Portuguese_European", tent);

            // Holds the same twenty-two keys as every other language's second map.
            var deploy = new Dictionary<string, string> {
                {"$msg_ws_mod_built", "Construído para o abrigo."},
                {"$msg_ws_mod_exists", "Já construído neste abrigo."},
                {"$msg_ws_mod_missing", "Faltam recursos"},
                {"$msg_ws_need_custom", "Precisa da barraca personalizada (bundle ausente?)."},
                {"$msg_ws_pack_storage", "Esvazie primeiro o baú do abrigo."},
                {"$msg_ws_upgraded", "Abrigo melhorado."},
                {"$msg_ws_level_max", "Abrigo já no nível máximo."},
                {"$msg_ws_decor_cap", "Decoração suficiente: melhore o abrigo."},
                {"$msg_ws_need_bench", "Construa primeiro a bancada."},
                {"$msg_ws_need_forge", "Construa primeiro a forja."},
                {"$msg_ws_chest_spilled", "Sem baú no acampamento: itens movidos para a mochila."},
                {"$msg_ws_not_owner", "Este é o abrigo de outra pessoa."},
                {"$msg_ws_rpc_denied", "Servidor negou a ação. Recursos devolvidos."},
                {"$msg_ws_rpc_timeout", "Servidor não respondeu. Recursos devolvidos, verifique o acampamento."},
                {"$msg_ws_acc_denied", "O dono fechou o acesso."},
                {"$msg_ws_acc_set", "Acesso atualizado."},
                {"$msg_ws_decor_removed", "Decoração removida."},
                {"$msg_ws_cook_max", "Espetos no máximo (2)."},
                {"$msg_ws_slot_busy_cook", "O fogo está ocupado pelo caldeirão. Remova-o para colocar espetos."},
                {"$msg_ws_slot_busy_cauldron", "O fogo está ocupado pelos espetos. Remova-os para colocar o caldeirão."},
                {"$msg_ws_need_cauldron", "Coloque primeiro o caldeirão."},
                {"$msg_ws_need_blackforge", "Construa primeiro a forja negra."}
            };
            // Registered under both names in the same order as the first map, so each Portuguese
            // variant ends up with the full key set.
            AddKit("Portuguese_Brazilian", deploy);
            AddKit("Portuguese_European", deploy);
        }

        /// <summary>
        /// Polish texts. The letters with diacritics need the same care over the source encoding as
        /// the Cyrillic and Chinese strings.
        /// </summary>
        private static void RegisterPolish()
        {
            // The three pack-refusal texts here, $msg_ws_pack_denied, $msg_ws_pack_unsafe and
            // $msg_ws_pack_sleeping, each give one reason packing stops. A new reason needs a new
            // key in every language, not a reworded existing one.
            AddKit("Polish", new Dictionary<string, string> {
                {"$item_ws_tentkit", "Zestaw namiotu wędrowca"},
                {"$item_ws_tentkit_desc", "Żerdzie i płótno na zimną noc. Wypij, by rozbić obóz. Zwijanie: Q (lub F5: ws_tent pack)."},
                {"$se_ws_deploy", "Rozbijanie obozu"},
                {"$se_ws_deploy_tooltip", "Stawianie schronienia."},
                {"$msg_ws_tent_raised", "Schronienie wędrowca przed wiatrem."},
                {"$msg_ws_tent_active", "Obóz już rozbity. Naciśnij Q, by go najpierw zwinąć. Zestaw zwrócony."},
                {"$msg_ws_tent_cooldown", "Spokojnie... obóz wciąż się rozbija."},
                {"$msg_ws_tent_packed", "Obóz zwinięty. Zestaw z powrotem u ciebie."},
                {"$msg_ws_tent_nothing", "Brak rozbitego obozu do zwinięcia."},
                {"$msg_ws_pack_denied", "Tylko właściciel może zwinąć obóz."},
                {"$msg_ws_pack_unsafe", "Stan obozu nieczytelny. Zwijanie przerwane, nic nie ruszono."},
                {"$msg_ws_pack_sleeping", "Ktoś śpi w łóżku. Zwiń później."}
            });
            // Second Polish map, registered under the same name, so the two calls together supply
            // every Polish key.
            AddKit("Polish", new Dictionary<string, string> {
                {"$msg_ws_mod_built", "Zbudowano dla schronienia."},
                {"$msg_ws_mod_exists", "Już zbudowane w tym schronieniu."},
                {"$msg_ws_mod_missing", "Brakuje zasobów"},
                {"$msg_ws_need_custom", "Potrzebny własny namiot (brak bundla?)."},
                {"$msg_ws_pack_storage", "Najpierw opróżnij skrzynię."},
                {"$msg_ws_upgraded", "Schronienie ulepszone."},
                {"$msg_ws_level_max", "Schronienie już na maks. poziomie."},
                {"$msg_ws_decor_cap", "Dość dekoracji: ulepsz schronienie."},
                {"$msg_ws_need_bench", "Najpierw zbuduj warsztat."},
                {"$msg_ws_need_forge", "Najpierw zbuduj kuźnię."},
                {"$msg_ws_chest_spilled", "Brak skrzyni w obozie: rzeczy w plecaku."},
                {"$msg_ws_not_owner", "To cudze schronienie."},
                {"$msg_ws_rpc_denied", "Serwer odrzucił akcję. Zasoby zwrócone."},
                {"$msg_ws_rpc_timeout", "Serwer nie odpowiada. Zasoby zwrócone, sprawdź obóz."},
                {"$msg_ws_acc_denied", "Właściciel zamknął dostęp."},
                {"$msg_ws_acc_set", "Dostęp zaktualizowany."},
                {"$msg_ws_decor_removed", "Dekoracja usunięta."},
                {"$msg_ws_cook_max", "Rożnów maks (2)."},
                {"$msg_ws_slot_busy_cook", "Palenisko zajęte przez kocioł. Usuń go, by postawić rożny."},
                {"$msg_ws_slot_busy_cauldron", "Palenisko zajęte przez rożny. Usuń je, by postawić kocioł."},
                {"$msg_ws_need_cauldron", "Najpierw postaw kocioł."},
                {"$msg_ws_need_blackforge", "Najpierw zbuduj czarną kuźnię."}
            });
        }

        /// <summary>
        /// Chinese texts use full-width punctuation such as （ and ： inside the strings. Q and
        /// ws_tent pack stay in Latin letters, as in every language.
        /// </summary>
        private static void RegisterChinese()
        {
            AddKit("Chinese", new Dictionary<string, string> {
                {"$item_ws_tentkit", "流浪者帐篷套件"},
                {"$item_ws_tentkit_desc", "应对寒夜的支杆与帆布。饮用以扎营。收营：按 Q（或 F5：ws_tent pack）。"},
                {"$se_ws_deploy", "正在扎营"},
                {"$se_ws_deploy_tooltip", "正在搭建庇护所。"},
                {"$msg_ws_tent_raised", "流浪者在风中的庇护所。"},
                {"$msg_ws_tent_active", "营地已经搭好。先按 Q 收起。套件已返还。"},
                {"$msg_ws_tent_cooldown", "稍等……营地还在搭建中。"},
                {"$msg_ws_tent_packed", "营地已收起。套件回来了。"},
                {"$msg_ws_tent_nothing", "没有已搭建的营地可收。"},
                {"$msg_ws_pack_denied", "只有营地主人才可以收营。"},
                {"$msg_ws_pack_unsafe", "营地状态无法读取。已取消收营，未动任何东西。"},
                {"$msg_ws_pack_sleeping", "有人睡在营地的床上。稍后再收。"}
            });
            // Second Chinese map. The limit in $msg_ws_cook_max sits in full-width parentheses
            // and, as elsewhere, is fixed text.
            AddKit("Chinese", new Dictionary<string, string> {
                {"$msg_ws_mod_built", "已为庇护所建造。"},
                {"$msg_ws_mod_exists", "该庇护所已建造。"},
                {"$msg_ws_mod_missing", "缺少资源"},
                {"$msg_ws_need_custom", "需要自定义帐篷（缺少 bundle？）。"},
                {"$msg_ws_pack_storage", "请先清空庇护所的箱子。"},
                {"$msg_ws_upgraded", "庇护所已升级。"},
                {"$msg_ws_level_max", "庇护所已满级。"},
                {"$msg_ws_decor_cap", "装饰够了：升级庇护所以放更多。"},
                {"$msg_ws_need_bench", "先建造工作台。"},
                {"$msg_ws_need_forge", "先建造锻造炉。"},
                {"$msg_ws_chest_spilled", "营地中没有箱子：物品已移入背包。"},
                {"$msg_ws_not_owner", "这是别人的庇护所。"},
                {"$msg_ws_rpc_denied", "服务器拒绝了操作。资源已返还。"},
                {"$msg_ws_rpc_timeout", "服务器无响应。资源已返还，请检查营地。"},
                {"$msg_ws_acc_denied", "营地主人关闭了访问。"},
                {"$msg_ws_acc_set", "访问权限已更新。"},
                {"$msg_ws_decor_removed", "装饰已移除。"},
                {"$msg_ws_cook_max", "烤叉已满（2）。"},
                {"$msg_ws_slot_busy_cook", "火堆被大锅占用。移开大锅以放置烤叉。"},
                {"$msg_ws_slot_busy_cauldron", "火堆被烤叉占用。移开烤叉以放置大锅。"},
                {"$msg_ws_need_cauldron", "先放置大锅。"},
                {"$msg_ws_need_blackforge", "先建造黑锻炉。"}
            });
        }

        /// <summary>
        /// Turkish texts, the last language Register adds.
        /// </summary>
        private static void RegisterTurkish()
        {
            // The Turkish description also names Q and F5 with ws_tent pack, so it needs the same
            // edit as the others if either changes.
            AddKit("Turkish", new Dictionary<string, string> {
                {"$item_ws_tentkit", "Gezgin Çadır Seti"},
                {"$item_ws_tentkit_desc", "Soğuk bir gece için direkler ve branda. Kamp kurmak için iç. Toplama: Q (veya F5: ws_tent pack)."},
                {"$se_ws_deploy", "Kamp Kuruluyor"},
                {"$se_ws_deploy_tooltip", "Barınak kuruluyor."},
                {"$msg_ws_tent_raised", "Rüzgara karşı gezgin barınağı."},
                {"$msg_ws_tent_active", "Kampın zaten kurulu. Önce toplamak için Q'ya bas. Set iade edildi."},
                {"$msg_ws_tent_cooldown", "Sakin... kamp hâlâ kuruluyor."},
                {"$msg_ws_tent_packed", "Kamp toplandı. Set geri geldi."},
                {"$msg_ws_tent_nothing", "Toplanacak kurulu kamp yok."},
                {"$msg_ws_pack_denied", "Kampı yalnızca sahibi toplayabilir."},
                {"$msg_ws_pack_unsafe", "Kamp durumu okunamıyor. Toplama iptal, hiçbir şeye dokunulmadı."},
                {"$msg_ws_pack_sleeping", "Biri kamp yatağında uyuyor. Sonra topla."}
            });
            // Second Turkish map. With it, every language named in this class has the same
            // thirty-four keys.
            AddKit("Turkish", new Dictionary<string, string> {
                {"$msg_ws_mod_built", "Barınak için inşa edildi."},
                {"$msg_ws_mod_exists", "Bu barınakta zaten inşa edilmiş."},
                {"$msg_ws_mod_missing", "Kaynaklar eksik"},
                {"$msg_ws_need_custom", "Özel çadır gerekli (bundle eksik?)."},
                {"$msg_ws_pack_storage", "Önce barınak sandığını boşalt."},
                {"$msg_ws_upgraded", "Barınak yükseltildi."},
                {"$msg_ws_level_max", "Barınak zaten en üst seviyede."},
                {"$msg_ws_decor_cap", "Yeterli dekor: daha fazlası için yükselt."},
                {"$msg_ws_need_bench", "Önce tezgahı inşa et."},
                {"$msg_ws_need_forge", "Önce demirci ocağını inşa et."},
                {"$msg_ws_chest_spilled", "Kampta sandık yok: eşyalar sırt çantana taşındı."},
                {"$msg_ws_not_owner", "Bu başkasının barınağı."},
                {"$msg_ws_rpc_denied", "Sunucu işlemi reddetti. Kaynaklar iade edildi."},
                {"$msg_ws_rpc_timeout", "Sunucu yanıt vermedi. Kaynaklar iade edildi, kampı kontrol et."},
                {"$msg_ws_acc_denied", "Barınak sahibi erişimi kapattı."},
                {"$msg_ws_acc_set", "Erişim güncellendi."},
                {"$msg_ws_decor_removed", "Dekor kaldırıldı."},
                {"$msg_ws_cook_max", "Şişler en fazla (2)."},
                {"$msg_ws_slot_busy_cook", "Ateş kazan tarafından tutuluyor. Şiş koymak için kaldır."},
                {"$msg_ws_slot_busy_cauldron", "Ateş şişler tarafından tutuluyor. Kazan koymak için kaldır."},
                {"$msg_ws_need_cauldron", "Önce kazanı koy."},
                {"$msg_ws_need_blackforge", "Önce kara demirci ocağını inşa et."}
            });
        }
    }
}
