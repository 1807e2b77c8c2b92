using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public class MachineContentsGen : MonoBehaviour
{

    public GameObject[] SpecialObjectPrefabs;
    public GameObject[] FillerObjectPrefabs;
    public GameObject EndgamePrefab;

    public BoxCollider SpawnVolume;
    public BoxCollider KeepoutVolume;
    public BoxCollider InsideMachineVolume;

    public int SpecialObjectsToGenerate = 5;
    public int FillerObjectsToGenerate = 100;

    public float AnimatedStartDelay = 4f;
    public float AnimatedGenTime = 4f;

    public AudioMixerGroup OutputGroup;
    public AudioClip RegularPrizeSpawn;
    public AudioClip BigPrizeSpawn;

    private AudioSource[] SFXEmitters;

    private float genTimer = 0;
    private float genRolloverTime = 0;
    private float genSecPerObj = 1;
    private List<GameObject> machineObjsToSpawn = new List<GameObject>();
    private List<GameObject> machineObjs = new List<GameObject>();

    private void Awake()
    {
        const int Emitters = 10;
        SFXEmitters = new AudioSource[Emitters];

        for (int i = 0; i < Emitters; ++i)
        {
            SFXEmitters[i] = gameObject.AddComponent<AudioSource>();
            SFXEmitters[i].outputAudioMixerGroup = OutputGroup;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (machineObjsToSpawn.Count > 0)
        {
            genTimer += Time.deltaTime;

            if(genTimer > AnimatedStartDelay)
            {
                genRolloverTime += Time.deltaTime;
                while(machineObjsToSpawn.Count > 0 && genRolloverTime > genSecPerObj)
                {
                    machineObjsToSpawn[0].SetActive(true);
                    playPrizeSpawnSfx(machineObjsToSpawn[0]);
                    machineObjsToSpawn.RemoveAt(0);
                    genRolloverTime -= genSecPerObj;
                }
            }

            if (machineObjsToSpawn.Count == 0)
            {
                CleanupOutsideMachine();
            }
        }
    }

    private void playPrizeSpawnSfx(GameObject prizeObj)
    {
        PrizeParent prize = PrizeParent.GetPrizeParent(prizeObj);
        bool isBigPrize = prize && prize.MajorPrize;
        AudioSource emitter = null; 
        AudioClip clip = isBigPrize ? BigPrizeSpawn : RegularPrizeSpawn;
        foreach (var e in SFXEmitters)
        {
            if (!e.isPlaying)
            {
                emitter = e;
                break;
            }
        }
        if (emitter != null)
        {
            emitter.pitch = Random.Range(0.5f, 1.5f);
            emitter.PlayOneShot(clip);
        }
    }

    private Vector3 randomPositionInVolume()
    {
        const int NUM_ATTEMPTS = 1000;
        for(int i = 0; i < NUM_ATTEMPTS; ++i)
        {
            Vector3 pos = new Vector3(
                Random.Range(SpawnVolume.bounds.min.x, SpawnVolume.bounds.max.x),
                Random.Range(SpawnVolume.bounds.min.y, SpawnVolume.bounds.max.y),
                Random.Range(SpawnVolume.bounds.min.z, SpawnVolume.bounds.max.z));

            if (!KeepoutVolume.bounds.Contains(pos))
            {
                return pos;
            }
        }

        // If we can't find a valid position after NUM_ATTEMPTS attempts, just return a corner of the spawn volume instead
        return SpawnVolume.bounds.min;
    }

    private GameObject randomFillerPrefab()
    {
        int index = Random.Range(0, FillerObjectPrefabs.Length);
        return FillerObjectPrefabs[index];
    }

    private GameObject spawnGachaObject()
    {
        return Object.Instantiate(randomFillerPrefab(), randomPositionInVolume(), Quaternion.identity);
    }

    List<GameObject> selectSpecialObjectPrefabs(int qty)
    {
        List<GameObject> selectedPrefabs = new List<GameObject>();
        List<GameObject> workingPrefabList = new List<GameObject>();

        if (GameManager.Global.SaveData.EndingsSeen.Length > 4)
        {
            PrizeParent pp = EndgamePrefab.GetComponent<PrizeParent>();
            workingPrefabList.Add(EndgamePrefab);
            if (!GameManager.Global.SaveData.SpecialItemsWon.Contains(pp.PrizeName))
            {
                workingPrefabList.Add(EndgamePrefab);
                workingPrefabList.Add(EndgamePrefab);
            }
            workingPrefabList.Add(EndgamePrefab);
        }

        // Loop through all special objects; objects not yet won get three entries in the
        // working list instead of one, raising their odds of being picked
        foreach (GameObject prefab in SpecialObjectPrefabs)
        {
            PrizeParent pp = prefab.GetComponent<PrizeParent>();
            if (!GameManager.Global.SaveData.SpecialItemsWon.Contains(pp.PrizeName))
            {
                workingPrefabList.Add(prefab);
                workingPrefabList.Add(prefab);
            }
            workingPrefabList.Add(prefab);
        }

        // Select random objects from the working list until we complete the list or
        // have enough prefabs to satisfy the required count
        while (workingPrefabList.Count > 0 && selectedPrefabs.Count < qty)
        {
            int index = Random.Range(0, workingPrefabList.Count);
            GameObject obj = workingPrefabList[index];
            selectedPrefabs.Add(obj);
            workingPrefabList.RemoveAll(go => go == obj);
        }

        return selectedPrefabs;
    }

    public void Cleanup()
    {
        foreach (GameObject go in machineObjs)
        {
            Object.Destroy(go);
        }
        machineObjs.Clear();
        machineObjsToSpawn.Clear();
    }

    public void GenerateAnimated()
    {
        List<GameObject> specialPrizesSelected = selectSpecialObjectPrefabs(SpecialObjectsToGenerate);

        int specialObjectCount = specialPrizesSelected.Count;

        int oddObjCount = specialObjectCount - 1;
        int evenObjCount = oddObjCount / 2;

        int index = 0;
        // Regardless, of special prize count's parity, alternate spawning one prize and filler.
        // If prize count is an odd number, this will end up producing one series of filler objects at the end.
        for (; index < evenObjCount; ++index)
        {
            GameObject prizeInstance = Object.Instantiate(specialPrizesSelected[index], randomPositionInVolume(), Quaternion.identity);
            prizeInstance.SetActive(false);
            machineObjs.Add(prizeInstance);
            machineObjsToSpawn.Add(prizeInstance);
        }

        // If we just finished the first half of the set, generate the first half of the filler objects.
        for (int j = 0; j < (FillerObjectsToGenerate / 2); ++j)
        {
            GameObject gmObject = spawnGachaObject();
            gmObject.SetActive(false);
            machineObjs.Add(gmObject);
            machineObjsToSpawn.Add(gmObject);
        }

        // Continue the alteration until we have another even amount of prize objects spawned...
        for (; index < oddObjCount; ++index)
        {
            GameObject prizeInstance = Object.Instantiate(specialPrizesSelected[index], randomPositionInVolume(), Quaternion.identity);
            prizeInstance.SetActive(false);
            machineObjs.Add(prizeInstance);
            machineObjsToSpawn.Add(prizeInstance);
        }

        // Same process as above....
        for (int j = 0; j < (FillerObjectsToGenerate / 2); ++j)
        {
            GameObject gmObject = spawnGachaObject();
            gmObject.SetActive(false);
            machineObjs.Add(gmObject);
            machineObjsToSpawn.Add(gmObject);
        }

        // Now that we're at an odd number of prizes, spawn the remainder and the remainder of the filler objects.
        for (; index < specialObjectCount; ++index)
        {
            GameObject prizeInstance = Object.Instantiate(specialPrizesSelected[index], randomPositionInVolume(), Quaternion.identity);
            prizeInstance.SetActive(false);
            machineObjs.Add(prizeInstance);
            machineObjsToSpawn.Add(prizeInstance);
        }

        genTimer = 0;
        genRolloverTime = 0;
        genSecPerObj = AnimatedGenTime / machineObjsToSpawn.Count;
    }

    public void Generate()
    {
        // This geneation logic attempts to uniform generate the prizes throughout the machine instead of 
        // piling them all up in one part of the machine.

        // First, gather a list of special objects that we're going to place
        List<GameObject> specialPrizesSelected = selectSpecialObjectPrefabs(SpecialObjectsToGenerate);

        int specialObjectCount = specialPrizesSelected.Count;

        // Since index is used for several loops, it needs to be declared here
        int index = 0;

        // The idea of these loops is to alternate generation: generate N prizes then M filler, etc. This will
        // create a spread of the prizes throughout the machine box. If alternation finishes in a filler object,
        // the last set of filler objects isn't generated in an alternating fashion.

        // First, figure out if we have an even or odd count of prizes.

        // These vars will let us generate 1/2 prizes, simulate physics on the prizes, delete out of bounds prizes, repeat
        int oddObjCount = specialObjectCount - 1;
        int evenObjCount = oddObjCount / 2;

        // Regardless, of special prize count's parity, alternate spawning one prize and filler.
        // If prize count is an odd number, this will end up producing one series of filler objects at the end.
        for (; index < evenObjCount; ++index)
        {
            GameObject prizeInstance = Object.Instantiate(specialPrizesSelected[index], randomPositionInVolume(), Quaternion.identity);
            machineObjs.Add(prizeInstance);
        }

        // Simulate the physics so the pieces settle into a stable position.
        SettlePhysics();

        // If we settled physics in the previous step and any pieces have fallen outside of the machine, remove them
        // since we can never deliver these pieces and can save on some processing for pieces outside playable space
        CleanupOutsideMachine();

        // If we just finished the first half of the set, generate and immidiately simulate physics
        // on the first half of the filler objects.
        for (int j = 0; j < (FillerObjectsToGenerate / 2); ++j)
        {
            GameObject gmObject = spawnGachaObject();
            machineObjs.Add(gmObject);
        }

        SettlePhysics();

        CleanupOutsideMachine();

        // Continue the alteration until we have another even amount of prize objects spawned...
        for (; index < oddObjCount; ++index)
        {
            GameObject prizeInstance = Object.Instantiate(specialPrizesSelected[index], randomPositionInVolume(), Quaternion.identity);
            machineObjs.Add(prizeInstance);
        }

        // Same process as above....
        SettlePhysics();
        CleanupOutsideMachine();
        for (int j = 0; j < (FillerObjectsToGenerate / 2); ++j)
        {
            GameObject gmObject = spawnGachaObject();
            machineObjs.Add(gmObject);
        }

        SettlePhysics();
        CleanupOutsideMachine();

        // Now that we're at an odd number of prizes, spawn the remainder and the remainder of the filler objects.
        for (; index < specialObjectCount; ++index)
        {
            GameObject prizeInstance = Object.Instantiate(specialPrizesSelected[index], randomPositionInVolume(), Quaternion.identity);
            machineObjs.Add(prizeInstance);
        }

        SettlePhysics();
        CleanupOutsideMachine();
    }

    void SettlePhysics()
    {
        Physics.simulationMode = SimulationMode.Script;
        Physics.Simulate(Time.fixedDeltaTime);
        foreach (GameObject machineObj in machineObjs)
        {
            Rigidbody[] rigidbodies = machineObj.GetComponentsInChildren<Rigidbody>();
            foreach (Rigidbody rigidBody in rigidbodies)
            {
                rigidBody.velocity = new Vector3(0, 0, 0);
                rigidBody.angularVelocity = new Vector3(0, 0, 0);
            }
        }
        for (float elapsed = 0; elapsed < 5; elapsed += Time.fixedDeltaTime)
        {
            Physics.Simulate(Time.fixedDeltaTime);
        }
        Physics.simulationMode = SimulationMode.FixedUpdate;
    }

    int CleanupOutsideMachine()
    {
        int removalCount = 0;
        foreach (GameObject machineObj in machineObjs.ToList())
        {
            Rigidbody[] rigidbodies = machineObj.GetComponentsInChildren<Rigidbody>();
            foreach (Rigidbody rigidBody in rigidbodies)
            {
                if (!InsideMachineVolume.bounds.Contains(rigidBody.transform.position))
                {
                    PrizeParent.DestroyPrize(machineObj);
                    machineObjs.Remove(machineObj);
                    ++removalCount;
                    break;
                }
            }
        }

        if (removalCount > 0)
        {
            Debug.LogWarningFormat("Cleaned up {0} prizes that escaped the machine during generation.", removalCount);
        }

        return removalCount;
    }
}
