/*
 * Holds, for one tile, the creation turn of each of twelve effect layers, indexed by the
 * TileEffect value, where a turn of 0 means the layer is absent; it also gives how many turns each
 * effect type lasts. The struct only wraps an array reference, so copies share the same layers and
 * a state read out of a dictionary can be changed in place. A default instance has no array, and
 * its methods then answer false or 0.
 */
using System.Runtime.CompilerServices;

namespace Boardgame.Board
{
    public struct TileEffectState
    {
        public TileLayerState[] layers;

        public TileEffectState(TileEffect type, int turnCreated)
        {
            // One slot per effect type, indexed by the enum's integer value; only the slot for the
            // given type gets a turn, so every other layer starts absent.
            this.layers = new TileLayerState[12];
            this.layers[(int)type].turnCreated = (byte)turnCreated;
        }

        public bool TrySetLayer(TileEffect type, int currentTurn)
        {
            if (layers == null)
            {
                return false;
            }

            var index = (int)type;
            var layer = layers[index];
            // Overwrites only with a strictly later turn: a layer set on turn 5 is not reset by a
            // call on turn 5 or 3, but is on turn 6. The result tells the caller whether the layer
            // changed.
            if (layer.turnCreated < currentTurn)
            {
                layer.turnCreated = (byte)currentTurn;
                layers[index] = layer;
                return true;
            }
            return false;
        }

        public bool TryExpire(TileEffect type, int currentTurn)
        {
            if (layers == null)
            {
                return false;
            }

            // The layer itself decides whether it has expired, given this type's lifetime.
            var expireTime = GetLayerExpireTime(type);
            return layers[(int)type].TryExpire(currentTurn, expireTime);
        }

        public bool HasActiveLayers(int currentTurn)
        {
            if (layers == null)
            {
                return false;
            }

            for (int i = 0; i < layers.Length; i++)
            {
                var layer = layers[i];
                if (!layer.HasExpired(currentTurn, GetLayerExpireTime((TileEffect)i)))
                {
                    return true;
                }
            }
            return false;
        }

        public int GetTurnCreated(TileEffect type)
        {
            if (layers == null)
            {
                return 0;
            }
            return layers[(int)type].turnCreated;
        }

        public bool IsActive(TileEffect type) 
        {
            if (layers == null)
            {
                return false;
            }
            return layers[(int)type].turnCreated > 0;
        }

        public void RemoveLayer(TileEffect type)
        {
            if (layers == null)
            {
                return;
            }
            var index = (int)type;
            var layer = layers[index];
            layer.turnCreated = 0;
            layers[index] = layer;
        }


        /// <summary>
        /// Lifetime in turns per effect type; any type not listed here gets 9_999.
        /// </summary>
        public int GetLayerExpireTime(TileEffect type)
        {
            switch (type)
            {
                case TileEffect.Gas:
                    {
                        return 3;
                    }
                case TileEffect.Acid:
                    {
                        return 4;
                    }
                case TileEffect.Web:
                    {
                        return 2;
                    }
                case TileEffect.Target:
                    {
                        return 0;
                    }
                case TileEffect.Water:
                    {
                        return 2;
                    }
                case TileEffect.Corruption:
                    {
                        return 2;
                    }
                default:
                    {
                        return 9_999;
                    }
            }
        }


    }
}
