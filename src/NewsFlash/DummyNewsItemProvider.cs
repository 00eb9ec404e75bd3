/*
 * Defines the per-language text record used in news entries and a hard-coded store of two sample
 * entries, each translated into six locales. GetAllNewsItems flattens every entry into a NewsItem
 * for one locale code, copying the raw timestamp, the id and the matching title and body. Unlike
 * the cloud provider, it has no default-locale fallback and does no date formatting.
 */
using System;
using UnityEngine;

namespace NewsFlash
{
    /// <summary>
    /// Serializable so Unity's serializers, including JsonUtility, can read and write its public
    /// fields.
    /// </summary>
    [Serializable]
    public class LocalizedNewsItem
    {
        /// <summary>
        /// Compared with == against requested codes, so matching is exact and case-sensitive:
        /// "en-us" does not match "en-US".
        /// </summary>
        public string locale;
        public string title;
        public string body;
    }

    public class DummyNewsItemStore
    {
        /// <summary>
        /// Static sample data shared by all instances; entries are listed newest first, and
        /// GetAllNewsItems keeps this order.
        /// </summary>
        private static NewsItemEntry[] newsItemEntries =
        {
            new NewsItemEntry
            {
                timestamp = "2021-05-21",
                newsId = "abc123",
                localizedNewsItems = 
                new []
                {
                    new LocalizedNewsItem
                    {
                        locale = "en-US",
                        title = "New adventure coming soon...",
                        body = "In Skirmish Mode you choose a hero, and the game will then pick two random heroes to go with you into the Necropolis.",
                    },
                    new LocalizedNewsItem
                    {
                        locale = "fr-FR",
                        title = "Nouvelle aventure à venir...",
                        body = "En mode Escarmouche, vous choisissez un héros et le jeu en choisit deux autres pour vous accompagner dans la Nécropole.",
                    },
                    new LocalizedNewsItem
                    {
                        locale = "es-ES",
                        title = "Habrá una aventura nueva pronto...",
                        body = "En el modo Escaramuza, eliges un personaje y el juego elige otros dos al azar que te acompañarán a la necrópolis.",
                    },
                    new LocalizedNewsItem
                    {
                        locale = "de-DE",
                        title = "Bald gibt es ein neues Abenteuer.",
                        body = "Im Gefecht-Modus kannst du dir einen Helden aussuchen. Das Spiel wählt 2 weitere, die dich in die Nekropolis begleiten.",
                    },
                    new LocalizedNewsItem
                    {
                        locale = "ko-KR",
                        title = "새 모험이 곧 추가됩니다...",
                        body = "소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다.",
                    },
                    new LocalizedNewsItem
                    {
                        locale = "ja-JP",
                        title = "新たなアドベンチャーは近日登場…",
                        body = "スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。",
                    },
                }
            },
            new NewsItemEntry
            {
                timestamp = "2018-03-01",
                newsId = "def456",
                localizedNewsItems = 
                new []
                {
                    new LocalizedNewsItem
                    {
                        locale = "en-US",
                        title = "Whirlwind Attack",
                        body = "A spinning sweep that damages all adjacent enemies."
                    },
                    new LocalizedNewsItem
                    {
                        locale = "fr-FR",
                        title = "Attaque tourbillon",
                        body = "Tornade infligeant des dégâts aux ennemis adjacents."
                    },
                    new LocalizedNewsItem
                    {
                        locale = "es-ES",
                        title = "Ataque arremolinado",
                        body = "Barrido giratorio que daña a todos los enemigos adyacentes."
                    },
                    new LocalizedNewsItem
                    {
                        locale = "de-DE",
                        title = "Wirbelwindangriff",
                        body = "Du drehst dich und fegst dabei alle benachbarten Feinde weg."
                    },
                    new LocalizedNewsItem
                    {
                        locale = "ko-KR",
                        title = "돌개바람 공격",
                        body = "회전하며 인접한 모든 적에게 대미지를 입힌다."
                    },
                    new LocalizedNewsItem
                    {
                        locale = "ja-JP",
                        title = "旋風剣",
                        body = "隣接する全ての敵にダメージを与える回転攻撃。"
                    },
                }
            }
        };

        public NewsItem[] GetAllNewsItems(string localeCode)
        {
            // There is one output slot per entry, so the result length always equals the entry
            // count, whatever the locale.
            var newsItems = new NewsItem[newsItemEntries.Length];
            for (var i = 0; i < newsItemEntries.Length; i++)
            {
                var source = newsItemEntries[i];
                // locale is never set on these items, and timestamp stays in its stored text form.
                var target = new NewsItem()
                {
                    timestamp = source.timestamp,
                    newsId = source.newsId
                };
                // Takes the first translation whose locale equals localeCode exactly. For example,
                // "de-DE" gets the German title and body, while "it-IT" matches nothing, so title
                // and body stay null and timestamp and newsId are still filled.
                for (var j = 0; j < source.localizedNewsItems.Length; j++)
                {
                    if (source.localizedNewsItems[j].locale == localeCode)
                    {
                        target.title = source.localizedNewsItems[j].title;
                        target.body = source.localizedNewsItems[j].body;
                        break;
                    }
                }
                newsItems[i] = target;
            }
            return newsItems;
        }
    }

}
