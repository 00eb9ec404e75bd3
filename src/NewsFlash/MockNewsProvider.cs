/*
 * Serves a fixed, in-memory set of news entries through the INewsProvider calls, with no network
 * access or parsing involved. FetchNews reports success at once, and then GetLatestNews,
 * GetNewsPage and the id and count getters all read the same static pages array, which every
 * instance shares. Each lookup takes one entry, picks the localized variant whose locale matches
 * exactly, falls back to en-US otherwise, and copies the chosen fields into a new NewsItem. Page
 * indices run from 0 for the newest entry to GetNewsPageCount() - 1 for the oldest, and an index
 * outside that range yields null rather than an exception.
 */
using System;
using UnityEngine;

namespace NewsFlash
{
    // providers usually don't produce 'NewsItem' objects, we really just
    // do this here because it's a lot simpler than inventing a json format

    public class MockNewsProvider : INewsProvider
    {
        private const string logCat = "MockNewsProvider";

        // news items are in order, with newest items first
        private static NewsItemEntry[] pages = new NewsItemEntry[]
        {
            new NewsItemEntry(){
                // The timestamp is kept as a plain string and copied verbatim into each NewsItem;
                // nothing in this class parses or sorts by it, so page order comes only from the
                // entry's position in the array. Every entry here carries the same six locales
                // with en-US listed first, so the en-US fallback lookup always finds a variant for
                // this data.
                timestamp = "2021-05-21",
                newsId = "abc123",
                localizedNewsItems = new LocalizedNewsItem[]{
                    new LocalizedNewsItem(){locale="en-US", title="New adventure coming soon...", body="In Skirmish Mode you choose a hero, and the game will then pick two random heroes to go with you into the Necropolis."},
                    new LocalizedNewsItem(){locale="fr-FR", title="Nouvelle aventure à venir...", body="En mode Escarmouche, vous choisissez un héros et le jeu en choisit deux autres pour vous accompagner dans la Nécropole."},
                    new LocalizedNewsItem(){locale="es-ES", title="Habrá una aventura nueva pronto...", body="En el modo Escaramuza, eliges un personaje y el juego elige otros dos al azar que te acompañarán a la necrópolis."},
                    new LocalizedNewsItem(){locale="de-DE", title="Bald gibt es ein neues Abenteuer.", body="Im Gefecht-Modus kannst du dir einen Helden aussuchen. Das Spiel wählt 2 weitere, die dich in die Nekropolis begleiten."},
                    new LocalizedNewsItem(){locale="ko-KR", title="새 모험이 곧 추가됩니다...", body="소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다."},
                    new LocalizedNewsItem(){locale="ja-JP", title="新たなアドベンチャーは近日登場…", body="スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。"},
                }
            },
            new NewsItemEntry(){
                timestamp = "2021-04-20",
                newsId = "def456",
                localizedNewsItems = new LocalizedNewsItem[]{
                    new LocalizedNewsItem(){locale="en-US", title="2. New adventure coming soon...", body="2. In Skirmish Mode you choose a hero, and the game will then pick two random heroes to go with you into the Necropolis."},
                    new LocalizedNewsItem(){locale="fr-FR", title="2. Nouvelle aventure à venir...", body="2. En mode Escarmouche, vous choisissez un héros et le jeu en choisit deux autres pour vous accompagner dans la Nécropole."},
                    new LocalizedNewsItem(){locale="es-ES", title="2. Habrá una aventura nueva pronto...", body="2. En el modo Escaramuza, eliges un personaje y el juego elige otros dos al azar que te acompañarán a la necrópolis."},
                    new LocalizedNewsItem(){locale="de-DE", title="2. Bald gibt es ein neues Abenteuer.", body="2. Im Gefecht-Modus kannst du dir einen Helden aussuchen. Das Spiel wählt 2 weitere, die dich in die Nekropolis begleiten."},
                    new LocalizedNewsItem(){locale="ko-KR", title="2. 새 모험이 곧 추가됩니다...", body="2. 소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다."},
                    new LocalizedNewsItem(){locale="ja-JP", title="2. 新たなアドベンチャーは近日登場…", body="2. スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。"},
                }
            },
            new NewsItemEntry(){
                timestamp = "2021-03-19",
                newsId = "ghi789",
                localizedNewsItems = new LocalizedNewsItem[]{
                    new LocalizedNewsItem(){locale="en-US", title="3. New adventure coming soon...", body="3. In Skirmish Mode you choose a hero, and the game will then pick two random heroes to go with you into the Necropolis."},
                    new LocalizedNewsItem(){locale="fr-FR", title="3. Nouvelle aventure à venir...", body="3. En mode Escarmouche, vous choisissez un héros et le jeu en choisit deux autres pour vous accompagner dans la Nécropole."},
                    new LocalizedNewsItem(){locale="es-ES", title="3. Habrá una aventura nueva pronto...", body="3. En el modo Escaramuza, eliges un personaje y el juego elige otros dos al azar que te acompañarán a la necrópolis."},
                    new LocalizedNewsItem(){locale="de-DE", title="3. Bald gibt es ein neues Abenteuer.", body="3. Im Gefecht-Modus kannst du dir einen Helden aussuchen. Das Spiel wählt 2 weitere, die dich in die Nekropolis begleiten."},
                    new LocalizedNewsItem(){locale="ko-KR", title="3. 새 모험이 곧 추가됩니다...", body="3. 소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다."},
                    new LocalizedNewsItem(){locale="ja-JP", title="3. 新たなアドベンチャーは近日登場…", body="3. スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。"},
                }
            },
            new NewsItemEntry(){
                timestamp = "1002-01-02",
                newsId = "lorem",
                localizedNewsItems = new LocalizedNewsItem[]{
                    new LocalizedNewsItem(){locale="en-US", title="Lorem ipsum dolor sit amet, consectetur adipiscing elit.", body="Lorem ipsum dolor sit amet, consectetur adipiscing elit. Etiam in nunc vitae purus imperdiet varius. Quisque auctor justo ac urna lacinia, sit amet consequat dui consequat. Ut sit amet lacinia nulla, a cursus leo. Suspendisse at mi arcu. Nullam posuere est vitae felis hendrerit, eu tristique sem pretium. Integer et cursus neque, vitae mattis purus. Phasellus nec mi vitae sapien tincidunt rutrum ac et erat. Etiam aliquam vitae neque id commodo. Proin eleifend, nulla id feugiat congue, nisl orci ultrices odio, a pulvinar mi dolor eget lectus. Morbi bibendum hendrerit purus, vitae fringilla nisi. Proin convallis aliquam urna. Donec ut rhoncus ante. Cras lacus lorem, bibendum ac tortor sed, convallis auctor velit. Suspendisse quis tempor enim. Suspendisse blandit justo quis fringilla egestas.\r\nDuis auctor lacinia finibus. Cras nec velit sollicitudin, sagittis odio nec, accumsan massa. Interdum et malesuada fames ac ante ipsum primis in faucibus. Integer ut faucibus magna. In ullamcorper tincidunt tortor vulputate pretium. Pellentesque posuere augue sit amet bibendum rutrum. Etiam a maximus libero, ut laoreet augue. Nam a erat viverra, posuere leo vitae, mollis lectus. Nullam finibus elementum augue, id semper est blandit eget. Integer venenatis ullamcorper commodo.\r\nCurabitur at leo tincidunt orci hendrerit euismod id sit amet ante. Cras lectus enim, facilisis vel nisi at, gravida viverra elit. Mauris eu augue tellus. Donec tristique augue lacus, ut scelerisque mi gravida quis. Praesent ullamcorper convallis ultricies. In et ante quis risus rutrum convallis sit amet quis lorem. Duis sit amet sapien at massa imperdiet lacinia. Suspendisse blandit semper varius.\r\nPraesent hendrerit lectus eu elementum scelerisque. Donec molestie leo vel diam dignissim, id gravida nulla semper. Nunc a turpis id mi vehicula cursus in et libero. Nam ut pellentesque lectus. Quisque magna odio, faucibus a lorem sed, tempus rutrum dui. Pellentesque blandit justo a odio pellentesque, id accumsan justo sollicitudin. Donec sed felis mollis, aliquet lectus sit amet, pulvinar felis.\r\nEtiam iaculis, erat non mattis iaculis, orci nisi fermentum leo, tempus hendrerit lectus urna lacinia mauris. Quisque vitae porta mi, eu pulvinar lacus. Suspendisse potenti. Sed ut ultrices elit. Sed ultrices ex a purus lobortis dapibus. Pellentesque auctor velit vel nisl tincidunt cursus. Nam eu mauris at felis vestibulum tincidunt. Cras pretium diam nibh, id dictum neque pharetra non. Integer egestas purus vitae consequat cursus. Suspendisse bibendum vestibulum risus ut mollis. Vivamus tempor metus eu pulvinar consectetur. Donec molestie tortor et suscipit molestie. Suspendisse pulvinar volutpat pulvinar. Donec tincidunt eros mauris, eget pretium libero varius eu. Vivamus ultricies interdum orci et convallis."},
                    new LocalizedNewsItem(){locale="fr-FR", title="Lorem ipsum dolor sit amet, consectetur adipiscing elit.", body="Lorem ipsum dolor sit amet, consectetur adipiscing elit. Etiam in nunc vitae purus imperdiet varius. Quisque auctor justo ac urna lacinia, sit amet consequat dui consequat. Ut sit amet lacinia nulla, a cursus leo. Suspendisse at mi arcu. Nullam posuere est vitae felis hendrerit, eu tristique sem pretium. Integer et cursus neque, vitae mattis purus. Phasellus nec mi vitae sapien tincidunt rutrum ac et erat. Etiam aliquam vitae neque id commodo. Proin eleifend, nulla id feugiat congue, nisl orci ultrices odio, a pulvinar mi dolor eget lectus. Morbi bibendum hendrerit purus, vitae fringilla nisi. Proin convallis aliquam urna. Donec ut rhoncus ante. Cras lacus lorem, bibendum ac tortor sed, convallis auctor velit. Suspendisse quis tempor enim. Suspendisse blandit justo quis fringilla egestas.\r\nDuis auctor lacinia finibus. Cras nec velit sollicitudin, sagittis odio nec, accumsan massa. Interdum et malesuada fames ac ante ipsum primis in faucibus. Integer ut faucibus magna. In ullamcorper tincidunt tortor vulputate pretium. Pellentesque posuere augue sit amet bibendum rutrum. Etiam a maximus libero, ut laoreet augue. Nam a erat viverra, posuere leo vitae, mollis lectus. Nullam finibus elementum augue, id semper est blandit eget. Integer venenatis ullamcorper commodo.\r\nCurabitur at leo tincidunt orci hendrerit euismod id sit amet ante. Cras lectus enim, facilisis vel nisi at, gravida viverra elit. Mauris eu augue tellus. Donec tristique augue lacus, ut scelerisque mi gravida quis. Praesent ullamcorper convallis ultricies. In et ante quis risus rutrum convallis sit amet quis lorem. Duis sit amet sapien at massa imperdiet lacinia. Suspendisse blandit semper varius.\r\nPraesent hendrerit lectus eu elementum scelerisque. Donec molestie leo vel diam dignissim, id gravida nulla semper. Nunc a turpis id mi vehicula cursus in et libero. Nam ut pellentesque lectus. Quisque magna odio, faucibus a lorem sed, tempus rutrum dui. Pellentesque blandit justo a odio pellentesque, id accumsan justo sollicitudin. Donec sed felis mollis, aliquet lectus sit amet, pulvinar felis.\r\nEtiam iaculis, erat non mattis iaculis, orci nisi fermentum leo, tempus hendrerit lectus urna lacinia mauris. Quisque vitae porta mi, eu pulvinar lacus. Suspendisse potenti. Sed ut ultrices elit. Sed ultrices ex a purus lobortis dapibus. Pellentesque auctor velit vel nisl tincidunt cursus. Nam eu mauris at felis vestibulum tincidunt. Cras pretium diam nibh, id dictum neque pharetra non. Integer egestas purus vitae consequat cursus. Suspendisse bibendum vestibulum risus ut mollis. Vivamus tempor metus eu pulvinar consectetur. Donec molestie tortor et suscipit molestie. Suspendisse pulvinar volutpat pulvinar. Donec tincidunt eros mauris, eget pretium libero varius eu. Vivamus ultricies interdum orci et convallis."},
                    new LocalizedNewsItem(){locale="es-ES", title="Lorem ipsum dolor sit amet, consectetur adipiscing elit.", body="Lorem ipsum dolor sit amet, consectetur adipiscing elit. Etiam in nunc vitae purus imperdiet varius. Quisque auctor justo ac urna lacinia, sit amet consequat dui consequat. Ut sit amet lacinia nulla, a cursus leo. Suspendisse at mi arcu. Nullam posuere est vitae felis hendrerit, eu tristique sem pretium. Integer et cursus neque, vitae mattis purus. Phasellus nec mi vitae sapien tincidunt rutrum ac et erat. Etiam aliquam vitae neque id commodo. Proin eleifend, nulla id feugiat congue, nisl orci ultrices odio, a pulvinar mi dolor eget lectus. Morbi bibendum hendrerit purus, vitae fringilla nisi. Proin convallis aliquam urna. Donec ut rhoncus ante. Cras lacus lorem, bibendum ac tortor sed, convallis auctor velit. Suspendisse quis tempor enim. Suspendisse blandit justo quis fringilla egestas.\r\nDuis auctor lacinia finibus. Cras nec velit sollicitudin, sagittis odio nec, accumsan massa. Interdum et malesuada fames ac ante ipsum primis in faucibus. Integer ut faucibus magna. In ullamcorper tincidunt tortor vulputate pretium. Pellentesque posuere augue sit amet bibendum rutrum. Etiam a maximus libero, ut laoreet augue. Nam a erat viverra, posuere leo vitae, mollis lectus. Nullam finibus elementum augue, id semper est blandit eget. Integer venenatis ullamcorper commodo.\r\nCurabitur at leo tincidunt orci hendrerit euismod id sit amet ante. Cras lectus enim, facilisis vel nisi at, gravida viverra elit. Mauris eu augue tellus. Donec tristique augue lacus, ut scelerisque mi gravida quis. Praesent ullamcorper convallis ultricies. In et ante quis risus rutrum convallis sit amet quis lorem. Duis sit amet sapien at massa imperdiet lacinia. Suspendisse blandit semper varius.\r\nPraesent hendrerit lectus eu elementum scelerisque. Donec molestie leo vel diam dignissim, id gravida nulla semper. Nunc a turpis id mi vehicula cursus in et libero. Nam ut pellentesque lectus. Quisque magna odio, faucibus a lorem sed, tempus rutrum dui. Pellentesque blandit justo a odio pellentesque, id accumsan justo sollicitudin. Donec sed felis mollis, aliquet lectus sit amet, pulvinar felis.\r\nEtiam iaculis, erat non mattis iaculis, orci nisi fermentum leo, tempus hendrerit lectus urna lacinia mauris. Quisque vitae porta mi, eu pulvinar lacus. Suspendisse potenti. Sed ut ultrices elit. Sed ultrices ex a purus lobortis dapibus. Pellentesque auctor velit vel nisl tincidunt cursus. Nam eu mauris at felis vestibulum tincidunt. Cras pretium diam nibh, id dictum neque pharetra non. Integer egestas purus vitae consequat cursus. Suspendisse bibendum vestibulum risus ut mollis. Vivamus tempor metus eu pulvinar consectetur. Donec molestie tortor et suscipit molestie. Suspendisse pulvinar volutpat pulvinar. Donec tincidunt eros mauris, eget pretium libero varius eu. Vivamus ultricies interdum orci et convallis."},
                    new LocalizedNewsItem(){locale="de-DE", title="Lorem ipsum dolor sit amet, consectetur adipiscing elit.", body="Lorem ipsum dolor sit amet, consectetur adipiscing elit. Etiam in nunc vitae purus imperdiet varius. Quisque auctor justo ac urna lacinia, sit amet consequat dui consequat. Ut sit amet lacinia nulla, a cursus leo. Suspendisse at mi arcu. Nullam posuere est vitae felis hendrerit, eu tristique sem pretium. Integer et cursus neque, vitae mattis purus. Phasellus nec mi vitae sapien tincidunt rutrum ac et erat. Etiam aliquam vitae neque id commodo. Proin eleifend, nulla id feugiat congue, nisl orci ultrices odio, a pulvinar mi dolor eget lectus. Morbi bibendum hendrerit purus, vitae fringilla nisi. Proin convallis aliquam urna. Donec ut rhoncus ante. Cras lacus lorem, bibendum ac tortor sed, convallis auctor velit. Suspendisse quis tempor enim. Suspendisse blandit justo quis fringilla egestas.\r\nDuis auctor lacinia finibus. Cras nec velit sollicitudin, sagittis odio nec, accumsan massa. Interdum et malesuada fames ac ante ipsum primis in faucibus. Integer ut faucibus magna. In ullamcorper tincidunt tortor vulputate pretium. Pellentesque posuere augue sit amet bibendum rutrum. Etiam a maximus libero, ut laoreet augue. Nam a erat viverra, posuere leo vitae, mollis lectus. Nullam finibus elementum augue, id semper est blandit eget. Integer venenatis ullamcorper commodo.\r\nCurabitur at leo tincidunt orci hendrerit euismod id sit amet ante. Cras lectus enim, facilisis vel nisi at, gravida viverra elit. Mauris eu augue tellus. Donec tristique augue lacus, ut scelerisque mi gravida quis. Praesent ullamcorper convallis ultricies. In et ante quis risus rutrum convallis sit amet quis lorem. Duis sit amet sapien at massa imperdiet lacinia. Suspendisse blandit semper varius.\r\nPraesent hendrerit lectus eu elementum scelerisque. Donec molestie leo vel diam dignissim, id gravida nulla semper. Nunc a turpis id mi vehicula cursus in et libero. Nam ut pellentesque lectus. Quisque magna odio, faucibus a lorem sed, tempus rutrum dui. Pellentesque blandit justo a odio pellentesque, id accumsan justo sollicitudin. Donec sed felis mollis, aliquet lectus sit amet, pulvinar felis.\r\nEtiam iaculis, erat non mattis iaculis, orci nisi fermentum leo, tempus hendrerit lectus urna lacinia mauris. Quisque vitae porta mi, eu pulvinar lacus. Suspendisse potenti. Sed ut ultrices elit. Sed ultrices ex a purus lobortis dapibus. Pellentesque auctor velit vel nisl tincidunt cursus. Nam eu mauris at felis vestibulum tincidunt. Cras pretium diam nibh, id dictum neque pharetra non. Integer egestas purus vitae consequat cursus. Suspendisse bibendum vestibulum risus ut mollis. Vivamus tempor metus eu pulvinar consectetur. Donec molestie tortor et suscipit molestie. Suspendisse pulvinar volutpat pulvinar. Donec tincidunt eros mauris, eget pretium libero varius eu. Vivamus ultricies interdum orci et convallis."},
                    new LocalizedNewsItem(){locale="ko-KR", title="새 모험이 곧 추가됩니다 새 모험이 곧 추가됩니다 새 모험이 곧 추가됩니다 ", body="소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다. 소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다. 소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다. 소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다. 소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다. 소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다.\r\n소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다. 소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다. 소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다. 소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다.\r\n소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다. 소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다. 소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다. 소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다. 소규모전에서는 플레이어가 영웅을 선택하면, 공동묘지를 함께 탐험할 영웅 2명이 무작위로 자동 선택됩니다."},
                    new LocalizedNewsItem(){locale="ja-JP", title="新たなアドベンチャーは近日登場 新たなアドベンチャーは近日登場", body="スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。\r\nスカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。\r\nスカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。\r\nスカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。 スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。スカーミッシュモードでは、君が選ぶヒーロー1人と、ゲームがランダムに選ぶ2人のヒーローとで死都に挑む。"}
                }
            }
        };

        /// <summary>
        /// Static field initializers run in textual order, so pages is already built when this
        /// runs; declaring this field above pages would read a null array and make type
        /// initialization fail. Because the array is ordered newest first, index 0 is the latest
        /// entry.
        /// </summary>
        private static NewsItemEntry latest = pages[0];

        /// <summary>
        /// Completes synchronously: the success callback runs before this method returns, and
        /// onFail is never invoked by this provider. Code that waits for the callback before
        /// reading news therefore finds the data available immediately.
        /// </summary>
        public void FetchNews(Action onSuccess, Action<string> onFail)
        {
            // A null success callback is skipped rather than invoked, so passing null is allowed
            // and the call still reaches the log line below.
            if (onSuccess != null)
                onSuccess();

            // Runs after onSuccess, so any log output written inside the callback appears before
            // this line; with the four entries defined above it reports 4 pages.
            Debug.Log($"MockNewsProvider: Fetched news response with {pages.Length} pages");
        }

        /// <summary>
        /// Returns the newest entry in the requested locale, or its en-US text if that locale is
        /// absent, as a NewsItem built fresh on each call.
        /// </summary>
        public NewsItem GetLatestNews(string locale, string dateFormat)
        {
            // Goes through the private helpers so that latest-news and paged lookups share one
            // locale-selection path.
            return GetLatestNewsItemForLocale(locale);
        }

        public NewsItem GetNewsPage(string locale, string dateFormat, int page)
        {
            // page is a zero-based index into the newest-first array: 0 gives the same entry as
            // GetLatestNews, 3 gives the oldest of the four, and anything outside 0 to 3 yields
            // null.
            return GetNewsPageItemForLocale(locale, page);
        }

        private NewsItem GetLatestNewsItemForLocale(string locale)
        {
            // latest refers to the entry at pages[0], so this returns the same content as
            // requesting page 0 in the same locale.
            return GetNewsItemForLocale(locale, latest);
        }

        /// <summary>
        /// Validates the index and hands the selected entry to the shared locale helper; invalid
        /// indices are logged only on this path, not in the id lookup further down.
        /// </summary>
        private NewsItem GetNewsPageItemForLocale(string locale, int page)
        {
            // The bounds are checked against the live page count, so with four pages the valid
            // indices are 0 to 3; page 4 or -1 goes to the error branch instead of throwing
            // IndexOutOfRangeException.
            if (page >= 0 && page < GetNewsPageCount())
            {
                // Indexing follows array order, newest first, so the timestamp strings play no
                // part in which entry a page number selects.
                return GetNewsItemForLocale(locale, pages[page]);
            }
            else
            {
                // The bad index is reported through Unity's error log and nothing is thrown, so
                // callers must handle the null return themselves.
                Debug.LogError($"MockNewsProvider: Tried to get invalid news page {page}");
                // This null looks the same as the null returned when no locale variant matches, so
                // the return value alone does not tell a caller which of the two cases occurred.
                return null;
            }
        }

        /// <summary>
        /// Chooses one localized variant of source in two passes: the first looks for an exact
        /// match on the requested locale, and the second runs only when the first fails and looks
        /// for en-US. Each pass stops at its first hit, so if an entry lists the same locale twice,
        /// the earlier listing wins. Example: asking for "it-IT" finds no match, the second pass
        /// hits en-US at index 0, and the returned item carries locale "en-US", which lets a caller
        /// see that the fallback was used.
        /// </summary>
        private NewsItem GetNewsItemForLocale(string locale, NewsItemEntry source)
        {
            // -1 marks "no match yet"; both the fallback test and the final check below compare
            // against it, so any index of 0 or above counts as found.
            int targetIndex = -1;

            // Find the first matching localized news item.
            for (int i = 0; i < source.localizedNewsItems.Length; i++)
            {
                // String == compares ordinally and case-sensitively, so "en-us" or "fr_FR" do not
                // match and drop to the fallback; a null locale matches nothing here and goes
                // straight to the en-US pass.
                if (source.localizedNewsItems[i].locale == locale)
                {
                    targetIndex = i;
                    // Breaking on the first hit keeps the earliest matching variant, which is how
                    // duplicate locales resolve.
                    break;
                }
            }

            // Use fallback news if the locale didn't match (keep in mind that the locale array may contain multiple elements of the same locale).
            if (targetIndex == -1)
            {
                // Reached only when the requested locale is absent; if the request was itself
                // "en-US" and the first pass failed, this pass fails too and the method returns
                // null.
                for (int i = 0; i < source.localizedNewsItems.Length; i++)
                {
                    // The fallback locale is a fixed literal; if it is changed, every entry needs
                    // a variant with the new code, or lookups for unlisted locales return null.
                    if (source.localizedNewsItems[i].locale == "en-US")
                    {
                        targetIndex = i;
                        break;
                    }
                }
            }

            // targetIndex is still -1 here only when the entry has neither the requested locale
            // nor en-US.
            if (targetIndex > -1)
            {
                // Combines the entry-level fields that all languages share (timestamp, newsId)
                // with the text of the chosen variant; locale comes from the variant itself, so it
                // can differ from the locale that was requested.
                NewsItem newsItem = new NewsItem()
                {
                    timestamp = source.timestamp,
                    newsId = source.newsId,

                    title = source.localizedNewsItems[targetIndex].title,
                    body = source.localizedNewsItems[targetIndex].body,
                    locale = source.localizedNewsItems[targetIndex].locale
                };
                // Each call builds a new NewsItem, so two calls for the same page and locale
                // return distinct objects with equal content.
                return newsItem;
            }

            // Null here means the entry has neither the requested locale nor en-US; with the data
            // above this does not occur, because every entry includes an en-US variant.
            return null;
        }

        public int GetNewsPageCount()
        {
            // Reads the length of the static array, so every instance reports the same count,
            // which is 4 for the data above.
            return pages.Length;
        }

        public string GetLatestNewsId()
        {
            // Gives the same id as GetNewsPageId(0), because latest is pages[0]; for the current
            // data that is "abc123".
            return latest.newsId;
        }

        public string GetNewsPageId(int page)
        {
            // Uses the same bounds as GetNewsPage but logs nothing: page 2 gives "ghi789", while
            // -1 or 4 returns null quietly. It ignores locale, so it returns an entry's id even
            // when no text variant would match.
            return (page < 0 || page >= pages.Length) ? null : pages[page].newsId;
        }
    }
}
