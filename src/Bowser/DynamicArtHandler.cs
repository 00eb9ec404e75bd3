/*
 * Picks which textures go on the dynamic art meshes so that every client ends up with the same
 * ones. The PhotonView owner takes a seed from Environment.TickCount, applies it at once and sends
 * it to each player who joins later. Other clients apply the art only when that catch-up RPC
 * arrives. Applying a seed chooses textures per category with a seeded shuffle and passes them,
 * with their total count, to TexturePacker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Photon.Realtime;

namespace Bowser
{
    public class DynamicArtHandler
    {
        private DynamicArtData data;
        private TexturePacker texturePacker;
        private NetworkManager networkManager;
        private int randomSeed;

        public DynamicArtHandler(DynamicArtData data, NetworkManager networkManager)
        {
            this.networkManager = networkManager;
            this.data = data;
            // A disabled component skips everything, including the room-join subscription and the
            // TexturePacker.
            if (!data.enabled) return;
            
            this.texturePacker = new TexturePacker(data.config.textureArrayMaterial);

            data.onDynamicArtCatchupRPC = OnDynamicArtCatchupRPC;

            if (data.photonView.IsMine)
            {
                randomSeed = Environment.TickCount;
                OnDynamicArtCatchupRPC(randomSeed);    
            }
            
            networkManager.onPlayerEnteredRoom += OnPlayerEnteredRoom;
        }

        private void OnDynamicArtCatchupRPC(int seedReceived)
        {
            randomSeed = seedReceived;

            var meshesDictionary = data.getDynamicArtMeshes;
            var (chosenTextures, arraySize) = GetDynamicArtChosenTextures(meshesDictionary);
                
            texturePacker.CreateAndSetTextures(meshesDictionary, chosenTextures, arraySize);
        }
       
       
        private (Dictionary<DynamicArtConfig.TextureType, List<Texture2D>> textureOut, int numberOfTextures) 
            GetDynamicArtChosenTextures(Dictionary<DynamicArtConfig.TextureType, List<MeshRenderer>> meshesDictionary)
        {
            var numberOfTextures = 0;
            var dict = new Dictionary<DynamicArtConfig.TextureType, List<Texture2D>>();
            var possibleTextureSelection = data.config.getDynamicArtTextures;
            foreach (DynamicArtConfig.TextureType type in Enum.GetValues(typeof(DynamicArtConfig.TextureType)))
            {
                var numberOfMeshes = meshesDictionary[type].Count;
                var numberOfAvailableTextures = possibleTextureSelection[type];

                // A category with no meshes or no textures still gets an empty list, so the result
                // has a key for every TextureType.
                if (numberOfMeshes == 0 || numberOfAvailableTextures.Count == 0)
                {
                    dict.Add(type, new List<Texture2D>());
                    continue;
                }
                
                var textures = GetRandom(numberOfAvailableTextures, numberOfMeshes);
                dict.Add(type, textures);
                numberOfTextures += textures.Count;
            }

            return (dict, numberOfTextures);
        }
        
        private List<Texture2D> GetRandom(List<Texture2D> artList, int amount)
        {
            // When there are too few textures, all of them are used. For example, 2 textures for 3
            // meshes gives both, and the config's own list is returned.
            if (artList.Count <= amount)
            {
                return artList;
            }
            
            // Each call creates a fresh Random from the shared seed, so clients with the same list
            // order get the same shuffle. For example, 5 textures for 3 meshes keeps the first 3
            // after shuffling.
            var rnd = new System.Random(randomSeed);
            return artList.OrderBy(x => rnd.Next()).ToList().GetRange(0, amount);
        }

        void OnPlayerEnteredRoom(Player newPlayer)
        {
            if (data.photonView.IsMine)
            {
                data.photonView.RPC(nameof(DynamicArtData.BowserOnDynamicArtCatchupRPC),newPlayer, randomSeed);
            }
        }

        public void Stop()
        {
            networkManager.onPlayerEnteredRoom -= OnPlayerEnteredRoom;
        }
    }
}
