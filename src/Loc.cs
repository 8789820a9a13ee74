/*
 * Maps short text keys to English, Russian or Ukrainian strings, and passes game tokens through
 * the game's own localization. Lang detects the selected language at most once per frame and
 * caches it as an index into each row of Texts. T picks that column, falls back to the first
 * (English) column, and returns the key itself for unknown keys. F fills a looked-up template with
 * arguments. Game hands a token to the game's Localization and returns it unchanged if that is
 * missing or throws.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TrophyTweaks
{
    /// <summary>
    /// Tiny en/ru/ua text table following the game's selected language.
    /// </summary>
    internal static class Loc
    {
        /// <summary>
        /// Starts at -1 so that it cannot equal Time.frameCount, which makes the first read of Lang
        /// always run Detect.
        /// </summary>
        private static int _langFrame = -1;
        /// <summary>
        /// Cached language index: 0 English, 1 Russian, 2 Ukrainian. It must match the column order
        /// of every row in Texts, because T indexes rows with it directly.
        /// </summary>
        private static int _lang;

        public static int Lang
        {
            get
            {
                // Detection runs again whenever the frame number moves on, so a language change
                // shows up on the next frame. Every string drawn within one frame shares a single
                // lookup.
                if (_langFrame != Time.frameCount)
                {
                    _langFrame = Time.frameCount;
                    _lang = Detect();
                }
                return _lang;
            }
        }

        private static int Detect()
        {
            try
            {
                // Compares against the game's language names exactly. A missing Localization
                // instance gives null, which matches neither name and falls through to 0.
                string lang = Localization.instance != null ? Localization.instance.GetSelectedLanguage() : null;
                if (lang == "Russian") return 1;
                if (lang == "Ukrainian") return 2;
            }
            catch
            {
            }
            // An exception thrown by the game's localization is swallowed here too, so Lang
            // degrades to English instead of breaking every UI string.
            return 0; // "English" — plain English for every other language
        }

        public static string T(string key)
        {
            string[] row;
            // An unknown key comes back as itself, so a missing entry shows its key text on screen
            // instead of throwing.
            if (!Texts.TryGetValue(key, out row)) return key;
            int lang = Lang;
            // Example: with lang 2 and the row {"Chance","Шанс","Шанс"}, the result is row[2]. A
            // row shorter than lang+1, or an empty string in that column, falls back to row[0].
            return lang < row.Length && !string.IsNullOrEmpty(row[lang]) ? row[lang] : row[0];
        }

        public static string F(string key, params object[] args)
        {
            // The translated template's {0}, {1} placeholders are filled by string.Format. For
            // example, F("vanilla_now", "5%", "10%") in English gives "vanilla 5%, now 10%". A
            // template that uses more placeholders than the arguments supplied throws
            // FormatException.
            return string.Format(T(key), args);
        }

        public static string Game(string token)
        {
            // Null or empty tokens are returned as they are, without calling into the game.
            if (string.IsNullOrEmpty(token)) return token;
            try
            {
                // Without a Localization instance the raw token is shown, so callers always get a
                // non-null string for a non-empty token.
                return Localization.instance != null ? Localization.instance.Localize(token) : token;
            }
            catch
            {
                return token;
            }
        }

        /// <summary>
        /// Each row lists its translations in the order English, Russian, Ukrainian, matching the
        /// indexes produced by Detect. Entries with {0}/{1} are templates meant for F, and their
        /// placeholders should appear in every column.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>
        {
            { "tile", new[] { "Trophy", "Trophy", "Trophy" } },
            { "tile_desc", new[] { "Trophy drop chance", "Шанс выпадения трофеев", "Шанс випадіння трофеїв" } },
            { "title", new[] { "Trophies", "Трофеи", "Трофеї" } },
            { "general", new[] { "General settings", "Общие настройки", "Загальні налаштування" } },
            { "search", new[] { "Search...", "Поиск...", "Пошук..." } },
            { "enabled", new[] { "Mod enabled", "Мод включён", "Мод увімкнено" } },
            { "how", new[] { "How to change the chance", "Как менять шанс", "Як змінювати шанс" } },
            { "mode_mult", new[] { "Multiply the vanilla chance", "Умножать ванильный шанс", "Множити ванільний шанс" } },
            { "multiplier", new[] { "Multiplier", "Множитель", "Множник" } },
            { "mode_fixed", new[] { "Same chance for all trophies", "Один шанс для всех трофеев", "Однаковий шанс для всіх трофеїв" } },
            { "chance", new[] { "Chance", "Шанс", "Шанс" } },
            { "hint_mult", new[] { "Each trophy drops with its vanilla chance × multiplier. ×1 = vanilla.", "Каждый трофей падает с ванильным шансом × множитель. ×1 = как в ванилле.", "Кожен трофей падає з ванільним шансом × множник. ×1 = як у ванілі." } },
            { "hint_fixed", new[] { "Every trophy drops with this chance, whatever the vanilla one is.", "Каждый трофей падает с этим шансом, независимо от ванильного.", "Кожен трофей падає з цим шансом, незалежно від ванільного." } },
            { "extra", new[] { "Extra", "Дополнительно", "Додатково" } },
            { "star_bonus", new[] { "Bonus per star", "Бонус за звезду", "Бонус за зірку" } },
            { "first", new[] { "First trophy of each kind: 100%", "Первый трофей каждого вида — 100%", "Перший трофей кожного виду — 100%" } },
            { "bosses", new[] { "Also change boss trophies", "Менять шанс и у боссов", "Змінювати шанс і в босів" } },
            { "hint_own", new[] { "To set a chance for one trophy, pick it in the list on the left.", "Свой шанс для отдельного трофея: выбери его в списке слева.", "Власний шанс для окремого трофея: вибери його у списку ліворуч." } },
            { "hint_first", new[] { "\"First trophy\" works when you don't have that trophy yet and the mob's death is processed by your game (usually a mob you fight nearby).", "«Первый трофей» срабатывает, если у тебя ещё нет этого трофея и смерть моба обрабатывает твоя игра (обычно это моб, с которым ты дерёшься рядом).", "«Перший трофей» спрацьовує, якщо в тебе ще немає цього трофея і смерть моба обробляє твоя гра (зазвичай це моб, з яким ти б'єшся поруч)." } },
            { "hint_pity", new[] { "The vanilla guarantee counter (patch 1.0.20) keeps working on top of these chances.", "Ванильный счётчик гарантии (патч 1.0.20) продолжает работать поверх этих шансов.", "Ванільний лічильник гарантії (патч 1.0.20) і далі працює поверх цих шансів." } },
            { "dropped_by", new[] { "Dropped by", "Кто роняет", "Хто впускає" } },
            { "vanilla_now", new[] { "vanilla {0}, now {1}", "ванилла {0}, сейчас {1}", "ваніла {0}, зараз {1}" } },
            { "stars", new[] { "1 star: {0}    2 stars: {1}", "1 звезда: {0}    2 звезды: {1}", "1 зірка: {0}    2 зірки: {1}" } },
            { "own_chance", new[] { "Own chance for this trophy", "Свой шанс для этого трофея", "Власний шанс для цього трофея" } },
            { "boss_note", new[] { "This is a boss trophy. It changes only if \"Also change boss trophies\" is on in the general settings.", "Это трофей босса. Он меняется, только если в общих настройках включено «Менять шанс и у боссов».", "Це трофей боса. Він змінюється, лише якщо в загальних налаштуваннях увімкнено «Змінювати шанс і в босів»." } },
            { "disabled_note", new[] { "The mod is off: vanilla chances are used.", "Мод выключен: действуют ванильные шансы.", "Мод вимкнено: діють ванільні шанси." } },
            { "vanilla", new[] { "All vanilla", "Всё как в ванилле", "Усе як у ванілі" } },
            { "cancel", new[] { "Cancel", "Отменить", "Скасувати" } },
            { "apply", new[] { "Apply", "Применить", "Застосувати" } },
            { "readonly", new[] { "Server settings: only the host or an admin can change them.", "Настройки сервера: менять их может только хост или админ.", "Налаштування сервера: змінювати їх може лише хост або адмін." } },
            { "server_nomod", new[] { "The server has no TrophyTweaks: these settings work only for you.", "На сервере нет TrophyTweaks: эти настройки действуют только для тебя.", "На сервері немає TrophyTweaks: ці налаштування діють лише для тебе." } },
            { "saved", new[] { "Saved", "Сохранено", "Збережено" } },
            { "sent", new[] { "Sent to the server", "Отправлено на сервер", "Надіслано на сервер" } },
            { "send_fail", new[] { "Couldn't reach the server", "Не удалось связаться с сервером", "Не вдалося зв'язатися із сервером" } },
            { "unsaved", new[] { "There are unsaved changes", "Есть несохранённые изменения", "Є незбережені зміни" } },
            { "close_hint", new[] { "{0} / Esc — close", "{0} / Esc — закрыть", "{0} / Esc — закрити" } },
            { "empty", new[] { "Nothing found", "Ничего не найдено", "Нічого не знайдено" } },
            { "g_all", new[] { "All", "Все", "Усі" } },
            { "g_meadows", new[] { "Meadows", "Луга", "Луки" } },
            { "g_blackforest", new[] { "Black Forest", "Чёрный лес", "Чорний ліс" } },
            { "g_swamp", new[] { "Swamp", "Болото", "Болото" } },
            { "g_mountains", new[] { "Mountains", "Горы", "Гори" } },
            { "g_plains", new[] { "Plains", "Равнины", "Рівнини" } },
            { "g_mistlands", new[] { "Mistlands", "Туманные земли", "Туманні землі" } },
            { "g_ashlands", new[] { "Ashlands", "Пепельные земли", "Попелясті землі" } },
            { "g_deepnorth", new[] { "Deep North", "Глубокий север", "Глибока північ" } },
            { "g_ocean", new[] { "Ocean", "Океан", "Океан" } },
            { "g_bosses", new[] { "Bosses", "Боссы", "Боси" } },
            { "g_other", new[] { "Other", "Другое", "Інше" } }
        };
    }
}
