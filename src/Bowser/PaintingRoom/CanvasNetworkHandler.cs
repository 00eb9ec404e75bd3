/*
 * Keeps each slot's painting canvas in sync between players over Photon PUN. Each
 * CanvasNetworkData slot has a queue of patch ids, the newest message for each id, and a per-patch
 * count of players still waiting for catch-up data. Tick runs on the owning client and turns dirty
 * or catch-up patches into messages through CreateMessage, which run-length encodes a patch when
 * the result fits. OnPhotonSerializeView writes the canvas id and as many queued messages as the
 * byte budget allows. On other clients it reads them back into CanvasHandler, creating or
 * switching canvases as needed.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

namespace Bowser.PaintingRoom {
    public class CanvasNetworkHandler {

        private CanvasNetworkData[] networkDataList;
        private CanvasHandler canvasHandler;
        private CanvasSizeData canvasSizeData;
        private IRemotePlayerCanvasManager remotePlayerCanvasManager;

        /// <summary>
        /// Throttles how often Tick gathers patches into messages, independently of the send
        /// throttle below.
        /// </summary>
        private TimeIntervalLimit gatherMessagesInterval;
        /// <summary>
        /// Throttles how often OnPhotonSerializeView writes messages; between runs it writes only
        /// the canvas id and a zero count.
        /// </summary>
        private TimeIntervalLimit sendMessageInterval;
        /// <summary>
        /// Scratch buffer reused by CreateMessage for color/count pairs. With 4099 bytes, a patch
        /// is sent compressed only if it encodes in at most 2048 pairs.
        /// </summary>
        private byte[] sharedColorCountPairArray;

        private NetworkSyncData networkSyncData;

        public CanvasNetworkHandler(NetworkSyncData networkSyncData, CanvasNetworkData[] networkDataList, CanvasSizeData canvasSizeData, CanvasHandler canvasHandler,
            IRemotePlayerCanvasManager remotePlayerCanvasManager) {

            this.networkSyncData = networkSyncData;
            this.canvasHandler = canvasHandler;
            this.networkDataList = networkDataList;
            this.canvasSizeData = canvasSizeData;
            this.remotePlayerCanvasManager = remotePlayerCanvasManager;

            gatherMessagesInterval = new TimeIntervalLimit(networkSyncData.gatherMessagesInterval);
            sendMessageInterval = new TimeIntervalLimit(networkSyncData.sendMessageInternal);
            sharedColorCountPairArray = new byte[4099];
            for (int i = 0; i < networkDataList.Length; i++) {
                var networkData = networkDataList[i];
                // Group 8 is the interest group that SetRoomInterestGroupActive switches, so these
                // views follow that group's receive and send state.
                networkData.view.Group = 8;
                networkData.slot = i;
                networkData.messageIdSendQueue = new Queue<byte>();
                networkData.messagesToSendById = new Dictionary<byte, IPatchNetworkMessage>();
                // One counter per patch, holding how many players still need that patch as
                // catch-up data.
                networkData.catchupPatchCounts = new int[canvasSizeData.patchCount];
                // The lambda captures this slot's networkData, so the one shared callback knows
                // which slot is serializing.
                networkData.onSerializeView += (stream, info) => OnPhotonSerializeView(networkData, stream, info);
            }

            //  register Message Types with Photon's serializer
            PhotonPeer.RegisterType(typeof(LowFidelityCanvasNetworkMessage), (byte)79, LowFidelityCanvasNetworkMessage.Serialize,
                LowFidelityCanvasNetworkMessage.Deserialize);
            // Type codes 77, 78 and 79 must be registered the same way on every client and must
            // not collide with other custom types registered with Photon.
            PhotonPeer.RegisterType(typeof(UncompressedPatchNetworkMessage), (byte)77,
                UncompressedPatchNetworkMessage.Serialize, UncompressedPatchNetworkMessage.Deserialize);
            PhotonPeer.RegisterType(typeof(RepeatedColorsCompressedPatchNetworkMessage), (byte)78, RepeatedColorsCompressedPatchNetworkMessage.Serialize,
                RepeatedColorsCompressedPatchNetworkMessage.Deserialize);
        }

        public void Stop() {
            foreach (var networkData in networkDataList) {
                networkData.Stop();
            }
        }

        /// <summary>
        /// Only locally owned slots produce messages here; remote slots change only through the
        /// reading branch of the serialize callback.
        /// </summary>
        public void Tick() {
            float realtimeSinceStartup = Time.time;
            if (gatherMessagesInterval.CanRun(realtimeSinceStartup)) {
                foreach (CanvasNetworkData networkData in networkDataList) {
                    if (networkData.view.IsMine) { // local owner
                        CanvasData canvasData = canvasHandler.GetCanvasForSlot(networkData.slot);
                        if (canvasData == null)
                            continue;

                        // process on the same frame all the patches that are dirtyProcess; but the input has to be changing each frame too. Send the results over the network.
                        if (canvasData.HasDirtyProcessPatches) {
                            // Every dirty patch is encoded in this pass, and
                            // CreateAndQueueMessageForIndex clears its dirty flag.
                            for (int i = 0; i < canvasData.patchCanvasData.Length; i++) {
                                if (canvasData.dirtyPatchesProcess[i]) {
                                    CreateAndQueueMessageForIndex(networkData, canvasData, (byte)i);
                                }
                            }
                        }

                        // for each catchup per gather limit; send patches that will have different pixels
                        for (int i = 0; i < networkSyncData.maxCatchupsPerGather; i++) {
                            // Searches from the cursor onward, wrapping around, for the next patch
                            // with a positive catch-up count.
                            if (TryGetNetworkDataCatchupIndex(networkData, out int catchupIndex)) {
                                CreateAndQueueMessageForIndex(networkData, canvasData, (byte)catchupIndex);
                                // Moves the cursor one past the patch just queued, wrapping at the
                                // end. For example, with 64 patches, 63 becomes (63+1+64)%64 = 0.
                                networkData.catchupPatchIndex = (networkData.catchupPatchIndex + 1 + networkData.catchupPatchCounts.Length) % networkData.catchupPatchCounts.Length;
                                // The cursor then jumps straight to the next pending patch. When
                                // none remain, the out value resets it to 0 and the loop ends
                                // early.
                                if (!TryGetNetworkDataCatchupIndex(networkData, out networkData.catchupPatchIndex)) {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A patch id is queued only once, but its stored message is always replaced, so a queued
        /// id sends the newest contents. The catch-up count is zeroed because one send serves every
        /// waiting player.
        /// </summary>
        private void CreateAndQueueMessageForIndex(CanvasNetworkData networkData, CanvasData canvasData, byte patchIndex) {
            if (!networkData.messageIdSendQueue.Contains(patchIndex))
                networkData.messageIdSendQueue.Enqueue(patchIndex);

            var message = CreateMessage(canvasData, patchIndex);

            // we always set message, even if an outdated message may be in there; we want to use the newest if its going to be sent
            networkData.messagesToSendById[patchIndex] = message;
            canvasData.dirtyPatchesProcess[patchIndex] = false;
            networkData.catchupPatchCounts[patchIndex] = 0;
        }
        /// <summary>
        /// Returns false with index 0 when no patch has a positive count.
        /// </summary>
        private bool TryGetNetworkDataCatchupIndex(CanvasNetworkData networkData, out int sendPatchIndex) {
            var length = networkData.catchupPatchCounts.Length;
            for (int i = 0; i < length; i++) {
                var catchupIndex = (networkData.catchupPatchIndex + i + length) % length;
                if (networkData.catchupPatchCounts[catchupIndex] > 0) {
                    sendPatchIndex = catchupIndex;
                    return true;
                }
            }
            sendPatchIndex = 0;
            return false;
        }
        /// <summary>
        /// Run-length encodes the patch into color/count pairs in the shared buffer. For example,
        /// indices 5,5,5,2 give pairs (5,3) and (2,1), so sharedArrayIndex ends at 4 and the
        /// message holds 2 pairs.
        /// </summary>
        private IPatchNetworkMessage CreateMessage(CanvasData canvasData, byte patchIndex) {
            if (!networkSyncData.compressPatchMessages) {
                return CreateUncompressedPatchMessage(canvasData, patchIndex);
            }

            // fill sharedColorCountPairArray and keep track of how many pairs
            int sharedArrayIndex = 0;
            bool overMaxColors = false;
            
            byte[] patchColorIndices = canvasData.patchCanvasData[patchIndex];
            byte currentColor = patchColorIndices[0];
            byte currentRepeatCount = 1;
            for (int j = 1; j < patchColorIndices.Length; j++) {
                byte nextColor = patchColorIndices[j];
                
                // Runs are capped at 255 so the count fits in a byte; a longer run starts a new
                // pair with the same color.
                if (nextColor == currentColor && currentRepeatCount < 255) { // the last count get added at the end of the loop
                    currentRepeatCount++;
                    continue;
                }

                sharedColorCountPairArray[sharedArrayIndex] = currentColor;
                sharedColorCountPairArray[sharedArrayIndex + 1] = currentRepeatCount;
                currentColor = nextColor;
                currentRepeatCount = 1;
                sharedArrayIndex += 2;
                // Stops as soon as 2049 pairs are written. The compressed form is then abandoned,
                // so the rest of the patch need not be scanned.
                if (sharedArrayIndex + 2 >= sharedColorCountPairArray.Length) {
                    overMaxColors = true;
                    break;
                }
            }

            // last one add on for the pairs
            if (!overMaxColors) {
                sharedColorCountPairArray[sharedArrayIndex] = currentColor;
                sharedColorCountPairArray[sharedArrayIndex + 1] = currentRepeatCount;
                sharedArrayIndex += 2;
                // The final pair can also push the total past 2048 pairs, which sends the patch
                // uncompressed.
                if (sharedArrayIndex + 2 >= sharedColorCountPairArray.Length) {
                    overMaxColors = true;
                }
            }
            
            if (!overMaxColors) {
                var compressedMessage = new RepeatedColorsCompressedPatchNetworkMessage((short)(sharedArrayIndex / 2)) {
                    patchId = patchIndex
                };
                // Only the used bytes are copied, because the buffer is reused for the next patch.
                System.Array.Copy(sharedColorCountPairArray, compressedMessage.colorAndCountPairs, sharedArrayIndex);
                return compressedMessage;
            }
            // create an uncompressed message since there were more than `MaxColorsCount` pairs
            return CreateUncompressedPatchMessage(canvasData, patchIndex);
        }

        #region Message Creating
        public UncompressedPatchNetworkMessage CreateUncompressedPatchMessage(CanvasData canvasData, byte patchIndex) {
            var patchNetworkMessage = new UncompressedPatchNetworkMessage {
                patchId = patchIndex,
                colorIndices = canvasData.patchCanvasData[patchIndex]
            };
            return patchNetworkMessage;
        }
        public LowFidelityCanvasNetworkMessage CreateLowFidelityCanvasMessage(CanvasData canvasData) {
            var lowFidelityCanvasMessage = new LowFidelityCanvasNetworkMessage();
            // Takes the first pixel of each patch as that patch's single color, giving a coarse
            // picture of the whole canvas in one message.
            for (int i = 0; i < canvasSizeData.patchCount; i++) {
                lowFidelityCanvasMessage.patchColorIndices[i] = canvasData.patchCanvasData[i][0];
            }

            return lowFidelityCanvasMessage;
        }
        public byte[] UncompressPatchMessage(RepeatedColorsCompressedPatchNetworkMessage compressedPatchNetworkMessage) {
            // The output always has 4096 entries. Runs past that length are dropped, and pixels no
            // pair reaches stay 0.
            byte[] patchColorIndices = new byte[4096];
            int index = 0;
            byte[] colorAndCountPairs = compressedPatchNetworkMessage.colorAndCountPairs;
            // The pair count is clamped to what the byte array actually holds, and a null array
            // decodes as no pairs.
            int pairCount = colorAndCountPairs == null ? 0 : Mathf.Min(compressedPatchNetworkMessage.pairCount, colorAndCountPairs.Length / 2);
            for (int i = 0; i < pairCount; i++) {
                byte color = colorAndCountPairs[i * 2];
                byte colorCount = colorAndCountPairs[i * 2 + 1];
                for (int j = 0; j < colorCount && index < patchColorIndices.Length; j++) {
                    patchColorIndices[index] = color;
                    index++;
                }
            }
            return patchColorIndices;
        }
        #endregion
        
        /// <summary>
        /// Asks Photon for the slot's view. Once IsMine holds, this client becomes the slot's
        /// sender in Tick and the writing branch.
        /// </summary>
        public void RequestOwnership(int slot) {
            var networkData = networkDataList[slot];
            var view = networkData.view;
            view.RequestOwnership();
        }

        #region In-Room player functions

        /// <summary>
        /// Adds one waiting player to every patch of the slot, so Tick resends the whole canvas
        /// patch by patch. The actor number appears only in the warning.
        /// </summary>
        public void QueueSlotPatchMessagesForPlayer(int slotIndex, int playerActorNumber) {
            var networkData = networkDataList[slotIndex];
            if (!networkData.view.IsMine) {
                BowserLog.LogWarning($"QueueSlotPatchMessagesForPlayer(slot={slotIndex}, player={playerActorNumber}) failed because network view is not locally owned!", this);
                return;
            }
            
            var length = networkData.catchupPatchCounts.Length;
            for (int catchupIndex = 0; catchupIndex < length; catchupIndex++) {
                networkData.catchupPatchCounts[catchupIndex]++;
            }
        }
        /// <summary>
        /// Removes one waiting player from every patch, clamping at 0 so repeated calls cannot go
        /// negative.
        /// </summary>
        public void ClearSlotPatchMessagesForPlayer(int slotIndex, int playerActorNumber) {
            var networkData = networkDataList[slotIndex];
            if (!networkData.view.IsMine) {
                BowserLog.LogWarning($"ClearSlotPatchMessagesForPlayer(slot={slotIndex}, player={playerActorNumber}) failed because network view is not locally owned!", this);
                return;
            }
            
            var length = networkData.catchupPatchCounts.Length;
            for (int catchupIndex = 0; catchupIndex < length; catchupIndex++) {
                networkData.catchupPatchCounts[catchupIndex] = Mathf.Max(0, networkData.catchupPatchCounts[catchupIndex] - 1);
            }
        }
        public void ClearAllLocalCatchupQueues() {
            foreach (var networkData in networkDataList) {
                if (networkData.view.IsMine) {
                    var length = networkData.catchupPatchCounts.Length;
                    for (int catchupIndex = 0; catchupIndex < length; catchupIndex++) {
                        networkData.catchupPatchCounts[catchupIndex] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Catch-up counts are left as they are, so Tick can queue those patches again.
        /// </summary>
        public void ClearAllLocalSendQueues() {
            foreach (var networkData in networkDataList) {
                if (networkData.view.IsMine) {
                    networkData.sendLowFidelityUpdate = false;
                    networkData.messagesToSendById.Clear();
                    networkData.messageIdSendQueue.Clear();
                }
            }
        }

        /// <summary>
        /// A fill replaces the whole canvas, so an owned slot drops its pending catch-up and patch
        /// messages. The fill color is stored even when the slot is not owned.
        /// </summary>
        public void SendFill(int slotIndex, byte colorIndex) {
            var networkData = networkDataList[slotIndex];
            if (networkData.view.IsMine) {
                System.Array.Clear(networkData.catchupPatchCounts, 0, networkData.catchupPatchCounts.Length);
                networkData.sendLowFidelityUpdate = false;
                networkData.messagesToSendById.Clear();
                networkData.messageIdSendQueue.Clear();
            }
            networkData.fillCanvasColorIndex = colorIndex;
        }

        /// <summary>
        /// Only sets a flag; the writing branch builds and sends the low-fidelity message on its
        /// next allowed send.
        /// </summary>
        public void SendLowFidelityData(int slotIndex) {
            var instance = canvasHandler.GetCanvasForSlot(slotIndex);
            var networkData = networkDataList[slotIndex];
            if (instance != null && networkData!= null && networkData.view.IsMine) {
                networkData.sendLowFidelityUpdate = true;
            }
        }

        #endregion

        #region Serialize PUN Callback 
        /// <summary>
        /// Reading must mirror writing: an int canvas id (-1 for none), a byte message count, then
        /// for each message a type byte followed by its payload.
        /// </summary>
        private void OnPhotonSerializeView(CanvasNetworkData instance, PhotonStream stream, PhotonMessageInfo info) {
            if (stream.IsWriting) {
                var canvasData = canvasHandler.GetCanvasForSlot(instance.slot);
                // Send Canvas ID
                stream.SendNext(canvasData == null ? -1 : canvasData.id);

                // Send Messages
                int messageCount = 0;
                bool sentAnyMessage = false;
                if (canvasData != null && sendMessageInterval.CanRun(Time.time)) {
                    // The byte counter drains like a leaky bucket, losing one interval's share of
                    // the target rate at each send. For example, 2000 bytes per second at 10
                    // intervals per second drains 200 bytes.
                    int targetSizeForSecond = Mathf.RoundToInt(networkSyncData.sendTargetBytesPerSecond / sendMessageInterval.IntervalsPerSecond);
                    instance.sentByteCounter = Mathf.Max(0, instance.sentByteCounter - targetSizeForSecond);

                    bool sendAnyMessages = true;
                    // Nothing is sent while the drained counter still exceeds a full second's
                    // budget.
                    if (instance.sentByteCounter > networkSyncData.sendTargetBytesPerSecond) { // sent bytes after substracting this frames allocation is still greater than target
                        sendAnyMessages = false;
                    }
                    if (sendAnyMessages) {
                        // Only one kind is sent per write: a fill first, then a low-fidelity
                        // update, then queued patches.
                        if (instance.CanFillCanvas) {
                            messageCount = 1;
                            sentAnyMessage = true;
                            stream.SendNext((byte)messageCount);
                            stream.SendNext((byte)NetworkMessageType.CanvasFill);
                            stream.SendNext(instance.fillCanvasColorIndex);
                            // Cleared after writing so the fill is sent once.
                            instance.fillCanvasColorIndex = null;
                        } else if (instance.sendLowFidelityUpdate) {
                            messageCount = 1;
                            sentAnyMessage = true;
                            stream.SendNext((byte)messageCount);
                            stream.SendNext((byte)NetworkMessageType.LowFidelityCanvas);
                            stream.SendNext(CreateLowFidelityCanvasMessage(canvasData));
                            instance.sendLowFidelityUpdate = false;

                        }
                        else if (instance.messageIdSendQueue.Count > 0) {
                            int byteCount = 0;

                            // determine message count
                            foreach (var messageIndex in instance.messageIdSendQueue) {
                                var networkMessage = instance.messagesToSendById[messageIndex];
                                messageCount++;
                                byteCount += networkMessage.TotalBytes;
                                // The message that crosses a limit has already been counted, so at
                                // least one queued message is sent per write even if it alone
                                // exceeds the limits.
                                if (instance.sentByteCounter + byteCount > networkSyncData.sendTargetBytesPerSecond || byteCount > networkSyncData.maxSendBytesInSingleSync) {
                                    break;
                                }
                            }

                            // send messages
                            stream.SendNext((byte)messageCount);
                            sentAnyMessage = true;
                            for (int i = 0; i < messageCount; i++) {
                                // Patches leave in the order their ids were first queued.
                                byte patchId = instance.messageIdSendQueue.Dequeue();
                                var networkMessage = instance.messagesToSendById[patchId];
                                if(networkMessage is RepeatedColorsCompressedPatchNetworkMessage compressedMessage) {
                                    stream.SendNext((byte)NetworkMessageType.RepeatedColorsCompressedPatch);
                                    stream.SendNext(compressedMessage);
                                }
                                else {
                                    stream.SendNext((byte)NetworkMessageType.UncompressedPatch);
                                    stream.SendNext((UncompressedPatchNetworkMessage)networkMessage);
                                }
                                instance.messagesToSendById.Remove(patchId);
                                // Sending a patch satisfies every waiting player, so its catch-up
                                // count is reset.
                                instance.catchupPatchCounts[patchId] = 0;
                                PaintingRoomProfiling.Network.OutgoingPatchMessageSize.Value += networkMessage.TotalBytes;
                                PaintingRoomProfiling.Network.OutgoingPatchMessageCount.Value++;
                            }
                            instance.sentByteCounter += byteCount;
                        }
                    }
                }
                // Readers always expect a count byte, so a zero count is written when nothing else
                // was.
                if (!sentAnyMessage) {
                    stream.SendNext((byte)messageCount);
                }
            }
            else {
                #region Reading

                var canvasData = canvasHandler.GetCanvasForSlot(instance.slot);

                // Try Create or Switch Canvas
                int receiveCurrentCanvasId = (int)stream.ReceiveNext();
                // A remote slot gets a canvas on the first id other than -1 and switches when the
                // id changes; -1 leaves the slot as it is.
                if (canvasData == null && receiveCurrentCanvasId != -1) { // have received update to create a canvas
                    remotePlayerCanvasManager.CreateCanvasForRemotePlayer(instance.slot, receiveCurrentCanvasId);
                }
                else if (canvasData != null && canvasData.id != receiveCurrentCanvasId && receiveCurrentCanvasId != -1) { // have received update to switch canvases
                    remotePlayerCanvasManager.SwitchCanvasForRemotePlayer(instance.slot, receiveCurrentCanvasId);
                }

                // Receive Messages
                byte messageCount = (byte)stream.ReceiveNext();
                // Every announced message is read, including ignored ones, so the stream stays
                // aligned.
                for (int i = 0; i < messageCount; i++) {
                    PaintingRoomProfiling.Network.IncomingPatchMessageCount.Value++;
                    var networkMessageType = (NetworkMessageType)(byte)stream.ReceiveNext();
                    
                    switch (networkMessageType) {
                        case NetworkMessageType.None:
                            break;
                        case NetworkMessageType.UncompressedPatch: {
                                var message = (UncompressedPatchNetworkMessage)stream.ReceiveNext();
                                PaintingRoomProfiling.Network.IncomingPatchMessageSize.Value += message.TotalBytes;
                                // Out-of-range patch ids are dropped only after their payload has
                                // been read, which keeps the stream aligned.
                                if (message.patchId >= canvasSizeData.patchCount)
                                    break;
                                canvasHandler.CopyPatchDataToCanvas(instance.slot, message.patchId, message.colorIndices);
                                break;
                            }
                        case NetworkMessageType.CanvasFill: {
                                byte colorIndex = (byte)stream.ReceiveNext();
                                canvasHandler.FillCanvas(instance.slot, colorIndex);
                                break;
                            }
                        case NetworkMessageType.LowFidelityCanvas: {
                                var message = (LowFidelityCanvasNetworkMessage)stream.ReceiveNext();
                                canvasHandler.ApplyLowFidelityCanvas(instance.slot, message.patchColorIndices);
                                PaintingRoomProfiling.Network.IncomingPatchMessageSize.Value += message.TotalBytes;
                                break;
                            }
                        case NetworkMessageType.RepeatedColorsCompressedPatch: {
                                var message = (RepeatedColorsCompressedPatchNetworkMessage)stream.ReceiveNext();
                                PaintingRoomProfiling.Network.IncomingPatchMessageSize.Value += message.TotalBytes;
                                if (message.patchId >= canvasSizeData.patchCount)
                                    break;
                                var patchColorIndices = UncompressPatchMessage(message);
                                canvasHandler.CopyPatchDataToCanvas(instance.slot, message.patchId, patchColorIndices);
                                break;
                            }
                        default:
                        // An unknown type has a payload of unknown size, so it cannot be skipped
                        // and reading stops with an exception.
                        throw new System.NotImplementedException($"'{networkMessageType}' not yet implemented");
                    }
                }
                #endregion
            }
        }
        #endregion

        /// <summary>
        /// Switches both receiving and sending for group 8, the group the constructor put every
        /// slot view in.
        /// </summary>
        public void SetRoomInterestGroupActive(bool isActive) {
            PhotonNetwork.SetInterestGroups((byte)8, isActive);
            PhotonNetwork.SetSendingEnabled((byte)8, isActive);
        }
    }
}
