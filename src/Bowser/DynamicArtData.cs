/*
 * Scene component that groups the renderers receiving dynamic art under the same TextureType
 * categories as DynamicArtConfig. Its getDynamicArtMeshes dictionary is rebuilt on each access.
 * Every enum value must have an entry, because DynamicArtHandler indexes the dictionary once per
 * value. The catch-up RPC forwards its int parameter, which carries the seed DynamicArtHandler
 * sends, to an assignable callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Bowser
{
    public class DynamicArtData : MonoBehaviour
    {
        public DynamicArtConfig config;
        public PhotonView photonView;
        
        [SerializeField]
        private List<MeshRenderer> posters66x101 = new List<MeshRenderer>();
        [SerializeField]
        private List<MeshRenderer> posters66x101Landscape = new List<MeshRenderer>();

        [SerializeField]
        private List<MeshRenderer> boxes30x24 = new List<MeshRenderer>();
        [SerializeField]
        private List<MeshRenderer> boxes30x30 = new List<MeshRenderer>();
        [SerializeField]
        private List<MeshRenderer> boxes40x35 = new List<MeshRenderer>();
        [SerializeField]
        private List<MeshRenderer> boxes10x15 = new List<MeshRenderer>();
        
        public Dictionary<DynamicArtConfig.TextureType, List<MeshRenderer>> getDynamicArtMeshes=> new Dictionary<DynamicArtConfig.TextureType, List<MeshRenderer>>
        {
            { DynamicArtConfig.TextureType.Posters66x101, posters66x101 },
            { DynamicArtConfig.TextureType.Posters66x101Landscape, posters66x101Landscape },
            
            { DynamicArtConfig.TextureType.Boxes30x24, boxes30x24 },
            { DynamicArtConfig.TextureType.Boxes30x30, boxes30x30 },
            { DynamicArtConfig.TextureType.Boxes40x35, boxes40x35 },
            { DynamicArtConfig.TextureType.Boxes10x15, boxes10x15 },
        };

        public Action<int> onDynamicArtCatchupRPC;
        
        [PunRPC]
        public void BowserOnDynamicArtCatchupRPC(int computerState) => onDynamicArtCatchupRPC?.Invoke(computerState);
    }
}
