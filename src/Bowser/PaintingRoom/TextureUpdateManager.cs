/*
 * Turns canvas changes into GPU texture updates at throttled rates. GatherCanvasUpdateJobs polls
 * every canvas for a pending whole-canvas fill and for dirty draw patches. Fills become one-shot
 * fill jobs, and patches become keyed patch jobs, queued as local for the active canvas or remote
 * for other canvases. A patch job uploads the patch's colour data into its small texture and blits
 * it into the canvas render texture at the patch's offset. Every queued key has a matching
 * jobsByIndex entry; the queues keep order and the dictionary absorbs duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bowser.PaintingRoom
{
    public class TextureUpdateData : MonoBehaviour
    {
        public Material fillMaterial;
        public Material copyAreaMaterial;

        /// <summary>
        /// maxProcessJobCount is the patch-job budget per Tick, and maxLocalJobProcessAmount is the
        /// fraction of it offered to the local queue.
        /// </summary>
        public int maxProcessJobCount = 8;
        [Range(0, 1)] public float maxLocalJobProcessAmount = 0.66f;

        [Header("Local")] 
        public float processJobGatherRate = 0.1f;
        public float processLocalJobQueueRate = 0.1f; //the rate at which the manager will process 1 chuck of local queue

        [Header("Remote")] 
        public float processRemoteJobQueueRate = 0.1f; //the rate at which the manager will process 1 chuck of remote queue
    }

    public class TextureUpdateManager
    {
        private TextureUpdateData data;
        private CanvasHandler canvasHandler;
        private CanvasSizeData canvasSizeData;
        
        private Material fillMaterialInstance;
        private int fillColorParamsId;

        private Material copyAreaMaterialInstance;
        private int copyAreaParamsId;

        private List<CanvasFillJob> fillJobList;

        /// <summary>
        /// Key example: slot 2 and patch 37 give 2037; keys stay distinct only while patch indices
        /// are below 1000.
        /// </summary>
        private Dictionary<int, CanvasPatchUpdateJob> jobsByIndex; // Key is the slot index * 1000 + patch index
        private Queue<int> localJobProcessQueue;
        private Queue<int> remoteJobProcessQueue;
        
        private TimeIntervalLimit jobGatherLimit;
        private TimeIntervalLimit localJobProcessLimit;
        private TimeIntervalLimit remoteJobProcessLimit;

        public TextureUpdateManager(TextureUpdateData data, CanvasSizeData canvasSizeData, CanvasHandler canvasHandler)
        {
            this.data = data;
            this.canvasHandler = canvasHandler;
            this.canvasSizeData = canvasSizeData;
            fillJobList = new List<CanvasFillJob>();
            // new Material copies the asset, so the SetColor and SetVector calls below change only
            // this manager's instances.
            fillMaterialInstance = new Material(data.fillMaterial);
            fillColorParamsId = Shader.PropertyToID("_Color");

            copyAreaMaterialInstance = new Material(data.copyAreaMaterial);
            copyAreaParamsId = Shader.PropertyToID("_AreaParams");

            jobsByIndex = new Dictionary<int, CanvasPatchUpdateJob>();

            jobGatherLimit = new TimeIntervalLimit(data.processJobGatherRate);
            
            localJobProcessQueue = new Queue<int>();
            localJobProcessLimit = new TimeIntervalLimit(data.processLocalJobQueueRate);
            
            remoteJobProcessQueue = new Queue<int>();
            remoteJobProcessLimit = new TimeIntervalLimit(data.processRemoteJobQueueRate);

        }

        /// <summary>
        /// Gathers dirty patches and fills at their rate, runs the queued fills, then spends one
        /// batch of maxProcessJobCount patch jobs: local jobs up to their share, remote jobs the rest.
        /// </summary>
        public void Tick()
        {
            float time = Time.time;
            if (jobGatherLimit.CanRun(time)) GatherCanvasUpdateJobs();
            // Fill jobs have no budget: every one gathered is drawn this tick.
            for (int i = 0; i < fillJobList.Count; i++) ProcessFillJob(fillJobList[i]);
            fillJobList.Clear();
            // Example: 8 × 0.66 = 5.28 rounds to 5 local jobs. If 3 run, remote gets 8 − 3 = 5,
            // and on ticks where the local limit does not run, remote may use all 8.
            int localProcessed = localJobProcessLimit.CanRun(time) ? ProcessPatchJobs(localJobProcessQueue, Mathf.RoundToInt(data.maxProcessJobCount * data.maxLocalJobProcessAmount)) : 0;
            if (remoteJobProcessLimit.CanRun(time)) ProcessPatchJobs(remoteJobProcessQueue, data.maxProcessJobCount - localProcessed);
        }

        private void GatherCanvasUpdateJobs()
        {
            for (int i = canvasHandler.canvasDataList.Count - 1; i >= 0; i--)
            {
                CanvasData canvasData = canvasHandler.canvasDataList[i];
                
                // The canvas's active state at gather time decides its queue, with active meaning
                // local.
                bool isActiveCanvas = canvasHandler.IsCanvasActive(canvasData);
                int slot = canvasHandler.GetSlotForCanvas(canvasData);
                if(canvasData.CanFillCanvas)
                {
                    fillJobList.Add(new CanvasFillJob()
                    {
                        slotIndex = slot, 
                        colorIndex = canvasData.fillCanvasColorIndex.Value,
                        color = canvasData.fillCanvasColor
                    });
                    // Clearing the nullable index after queuing means each requested fill is
                    // queued once.
                    canvasData.fillCanvasColorIndex = null;
                }

                if (canvasData.HasDirtyDrawPatches)
                {
                    for (int j = 0; j < canvasData.dirtyPatchesDraw.Length; j++)
                    {
                        if (canvasData.dirtyPatchesDraw[j])
                        {
                            AddPatchUpdateJob(slot, j, isActiveCanvas);
                            // Each dirty flag is cleared as its job is added, so a patch dirtied
                            // again later is picked up on a following gather.
                            canvasData.dirtyPatchesDraw[j] = false;
                        }
                    }
                }
            }
        }

        private void AddPatchUpdateJob(int slotIndex, int patchIndex, bool isLocal)
        {
            int jobIndex = GetJobIndex(slotIndex, patchIndex);
            
            // A key that is already pending is not queued again and only its dictionary entry is
            // replaced. Repeated changes to one patch cost one job, and the job stays in whichever
            // queue it first joined.
            if (!jobsByIndex.ContainsKey(jobIndex))
            {
                if (isLocal)
                {
                    localJobProcessQueue.Enqueue(jobIndex);
                }
                else
                {
                    remoteJobProcessQueue.Enqueue(jobIndex);
                }
            }
            jobsByIndex[jobIndex] = new CanvasPatchUpdateJob()
            {
                slotIndex = slotIndex,
                patchIndex = patchIndex
            };
        }

        private int ProcessPatchJobs(Queue<int> jobQueue, int jobCount)
        {
            int jobsProcessed = 0;
            if (jobQueue.Count == 0) return jobsProcessed;

            // A jobCount of zero or less processes nothing and returns 0.
            while (jobQueue.Count > 0 && jobCount > 0)
            {
                int jobIndex = jobQueue.Dequeue();
                CanvasPatchUpdateJob job = jobsByIndex[jobIndex];
               
                ProcessPatchJob(job);
                // The entry is removed even when ProcessPatchJob logged a warning and returned
                // early, so failed jobs are dropped, not retried.
                jobsByIndex.Remove(jobIndex);
                jobCount--;
                jobsProcessed++;
            }

            return jobsProcessed;
        }

        private void ProcessPatchJob(CanvasPatchUpdateJob job)
        {
            var canvasData = canvasHandler.GetCanvasForSlot(job.slotIndex);
            if (canvasData == null)
            {
                BowserLog.LogWarning($"ProcessPatchJob {job} failed because canvasData not found for slot {job.slotIndex}");
                return;
            }

            if (canvasData.patchTextures == null)
            {
                BowserLog.LogWarning($"ProcessPatchJob {job} failed because canvasData.patchTextures null");
                return;
            }
            
            if (canvasData.patchColorData == null)
            {
                BowserLog.LogWarning($"ProcessPatchJob {job} failed because canvasData.patchColorData null");
                return;
            }
            
            Texture2D patchTexture = canvasData.patchTextures[job.patchIndex];
            // SetPixels32 loads the patch's Color32 array, and Apply(false, false) uploads it
            // without regenerating mipmaps while keeping the texture readable.
            patchTexture.SetPixels32(canvasData.patchColorData[job.patchIndex]);
            patchTexture.Apply(false, false);

            canvasSizeData.GetPatchXYWithIndex(job.patchIndex, out int xIndex, out int yIndex);
            // The patch's offset and scale from GetPatchTextureOffsetAndScale go into _AreaParams
            // on the copy material before the patch is blitted into the canvas render texture.
            copyAreaMaterialInstance.SetVector(copyAreaParamsId, canvasSizeData.GetPatchTextureOffsetAndScale(xIndex, yIndex));
            Graphics.Blit(patchTexture, canvasData.canvasTexture, copyAreaMaterialInstance);
        }

        private void ProcessFillJob(CanvasFillJob job)
        {
            var canvasData = canvasHandler.GetCanvasForSlot(job.slotIndex);
            if (canvasData == null)
            {
                BowserLog.LogWarning($"ProcessJob {job} failed because canvasData null for slot {job.slotIndex}");
                return;
            }
            fillMaterialInstance.SetColor(fillColorParamsId, job.color);
            // Blit with a null source renders fillMaterialInstance, set to the job's colour, into
            // the canvas render texture.
            Graphics.Blit(null,canvasData.canvasTexture, fillMaterialInstance);
        }

        /// <summary>
        /// Both overloads write a whole destination at once. This one copies a texture; the colour
        /// overload renders through the shared fill material instance, whose colour it sets on
        /// every call.
        /// </summary>
        public void UpdateFullTexture(Texture2D patchTexture, RenderTexture destTexture)
        {
            Graphics.Blit(patchTexture, destTexture);
        }
        
        public void UpdateFullTexture(Color32 color, RenderTexture destTexture)
        {
            fillMaterialInstance.SetColor(fillColorParamsId, color);
            Graphics.Blit(null, destTexture, fillMaterialInstance);
        }

        public void RemoveAllJobs()
        {
            fillJobList.Clear();
            localJobProcessQueue.Clear();
            remoteJobProcessQueue.Clear();
            jobsByIndex.Clear();
        }

        public void RemoveAllJobsForSlotFromQueue(int slotIndex, QueueType queueType)
        {
            // Rebuilds the chosen queue without the slot's keys, keeping other keys in order and
            // removing the slot's entries from jobsByIndex; the other queue is untouched.
            Queue<int> queue = (queueType == QueueType.Local) ? localJobProcessQueue : remoteJobProcessQueue;
            Queue<int> updatedJobs = new Queue<int>();
            foreach (int jobIndex in queue)
            {
                var patchJob = jobsByIndex[jobIndex];
                if (patchJob.slotIndex != slotIndex)
                {
                    updatedJobs.Enqueue(jobIndex);
                }
                else
                {
                    jobsByIndex.Remove(jobIndex);
                }
            }

            switch (queueType)
            {
                case QueueType.Local:
                    localJobProcessQueue = updatedJobs;
                    break;
                case QueueType.Remote:
                    remoteJobProcessQueue = updatedJobs;
                    break;
                default:
                    throw new System.NotSupportedException($"Unsupported QueueType {queueType}");
            }
        }

        private int GetJobIndex(int slowIndex, int patchIndex)
        {
            return slowIndex * 1000 + patchIndex;
        }
        
        

        public struct CanvasFillJob
        {
            public int slotIndex;
            public byte colorIndex;
            public Color32 color;
        }
        
        private struct CanvasPatchUpdateJob
        {
            public int slotIndex;
            public int patchIndex;
        }

        public enum QueueType
        {
            Local = 0,
            Remote = 1
        }
    }
}
