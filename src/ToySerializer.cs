/*
 * Converts the toy in the scene to a binary stream and rebuilds it again. SaveToFile walks every
 * object tagged "Aggregate" (a rigid group whose children are Base or DemiCube blocks) and every
 * object tagged "Non-aggregable" (a single wheel or reactor), copies them into nested Serialized*
 * records, and stores each joint as the BlockId of the block at its far end. Each record writes
 * its fields in a fixed order, and its load reads them back in the same order, because the stream
 * carries no tags or lengths beyond list counts. LoadFromFile and LoadPrefab read that layout and
 * pass it to LoadSerializedToy, which clears the manager, spawns every block, and only then
 * recreates joints, since a joint may name a block that comes later in the stream.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class ToySerializer {
    /// <summary>
    /// Stores components as doubles, so each vector takes 24 bytes in the stream (three 8-byte
    /// values) and is narrowed back to float on load.
    /// </summary>
    [Serializable] public class SerializedVector3 {
        public double x;
        public double y;
        public double z;
        public SerializedVector3() {x = y = z = 0.0;}
        public SerializedVector3(Vector3 vec) {x = vec.x; y = vec.y; z = vec.z;}
        /// <summary>
        /// Writes x, y, z in that order, which is the order load reads them.
        /// </summary>
        public void save(BinaryWriter writer) {
            writer.Write(x);writer.Write(y);writer.Write(z);
        }
        public void load(BinaryReader reader) {
            x = reader.ReadDouble();
            y = reader.ReadDouble();
            z = reader.ReadDouble();
        }
        public Vector3 toVector3() {
            return new Vector3((float)x,(float)y,(float)z);
        }        
    }

    /// <summary>
    /// One block inside an aggregate. Its record is position, rotation (Euler angles), type, color
    /// and id, which comes to 24 + 24 + 4 + 4 + 4 = 60 bytes; save expects position and rotation to
    /// be set.
    /// </summary>
    [Serializable] public class SerializedAggregableBlock {
        public SerializedVector3 position;
        public SerializedVector3 rotation;
        public int type;
        public int color;
        /// <summary>
        /// Holds the BlockId at save time. On load it only serves as a key for reconnecting joints,
        /// because the rebuilt block receives a new id from the manager.
        /// </summary>
        public int id;
        public SerializedAggregableBlock() {}
        public void save(BinaryWriter writer) {
            position.save(writer);
            rotation.save(writer);
            writer.Write(type);
            writer.Write(color);
            writer.Write(id);
        }
        /// <summary>
        /// Allocates fresh vectors before reading, so the record does not depend on earlier
        /// contents.
        /// </summary>
        public void load(BinaryReader reader) {
            position = new SerializedVector3();
            rotation = new SerializedVector3();
            position.load(reader);
            rotation.load(reader);
            type = reader.ReadInt32();
            color = reader.ReadInt32();
            id = reader.ReadInt32();            
        }
    }
    
    /// <summary>
    /// Base for records that own joints; each entry is the saved BlockId of a connected block. The
    /// layout is an int count followed by that many ints.
    /// </summary>
    [Serializable] public class JointableStructure {
        public List<int> joints;
        public JointableStructure() {joints = new List<int>();}
        public void AddJointTo(int blockId) {joints.Add(blockId);}
        public virtual void save(BinaryWriter writer) {
            writer.Write(joints.Count);
            foreach(int bkey in joints) {
                writer.Write(bkey);
            }
        }
        /// <summary>
        /// Appends to joints rather than replacing the list, so it expects a freshly constructed
        /// instance, which every caller here provides.
        /// </summary>
        public virtual void load(BinaryReader reader) {
            int dim = reader.ReadInt32();
            for(int i = 0;i < dim;i++) {
                joints.Add(reader.ReadInt32());
            }
        }
    }
    
    /// <summary>
    /// Writes its blocks before its inherited joints. For example, two blocks and one joint take 4
    /// + 2×60 + 4 + 4 = 132 bytes.
    /// </summary>
    [Serializable] public class SerializedAggregate : JointableStructure {
        public List<SerializedAggregableBlock> blocks;
        public SerializedAggregate() { 
            blocks = new List<SerializedAggregableBlock>();
        }
        public override void save(BinaryWriter writer) {
            writer.Write(blocks.Count);
            foreach(SerializedAggregableBlock sblock in blocks) {
                sblock.save(writer);
            }
            base.save(writer);
        }
        /// <summary>
        /// Clears blocks first, then reads exactly as many records as the count says, and reads the
        /// joints last to mirror save.
        /// </summary>
        public override void load(BinaryReader reader) {
            int dim = reader.ReadInt32();
            blocks.Clear();
            for(int i = 0;i < dim;i++) {
                SerializedAggregableBlock sblock = new SerializedAggregableBlock();
                sblock.load(reader);
                blocks.Add(sblock);
            }
            base.load(reader);
        }
    }
    
    /// <summary>
    /// A stand-alone block with the same fields as an aggregable block, plus force, which is
    /// written after id and before the inherited joints.
    /// </summary>
    [Serializable] public class SerializedNonAggregableBlock : JointableStructure {
        public SerializedVector3 position;
        public SerializedVector3 rotation;
        public int type;
        public int color;
        public int id;
        /// <summary>
        /// For a wheel this holds the constant torque, and for any other type the relative force.
        /// On load the block type decides which one is restored.
        /// </summary>
        public SerializedVector3 force;
        public SerializedNonAggregableBlock() {}
        public override void save(BinaryWriter writer) {
            position.save(writer);
            rotation.save(writer);
            writer.Write(type);
            writer.Write(color);
            writer.Write(id);
            force.save(writer);
            base.save(writer);
        }
        public override void load(BinaryReader reader) {
            position = new SerializedVector3();
            rotation = new SerializedVector3();
            force = new SerializedVector3();
            position.load(reader);
            rotation.load(reader);
            type = reader.ReadInt32();
            color = reader.ReadInt32();
            id = reader.ReadInt32();
            force.load(reader);
            base.load(reader);
        }
    }
                
    /// <summary>
    /// Root record: the aggregate count and aggregates, then the non-aggregable count and blocks.
    /// An empty toy is just two zero ints, 8 bytes.
    /// </summary>
    [Serializable] public class SerializedToy {
        public List<SerializedAggregate> aggregates;
        public List<SerializedNonAggregableBlock> nonAggregableBlocks;
        public SerializedToy() { 
            aggregates = new List<SerializedAggregate>();
            nonAggregableBlocks = new List<SerializedNonAggregableBlock>();
        }
        public void save(BinaryWriter writer) {
            writer.Write(aggregates.Count);
            foreach(SerializedAggregate saggr in aggregates) {
                saggr.save(writer);
            }
            writer.Write(nonAggregableBlocks.Count);
            foreach(SerializedNonAggregableBlock nsblock in nonAggregableBlocks) {
                nsblock.save(writer);
            }
        }
        public void load(BinaryReader reader) {
            int dim = reader.ReadInt32();
            aggregates.Clear();
            for(int i = 0;i < dim;i++) {
                SerializedAggregate saggr = new SerializedAggregate();
                saggr.load(reader);
                aggregates.Add(saggr);
            }
            dim = reader.ReadInt32();
            nonAggregableBlocks.Clear();
            for(int i = 0;i < dim;i++) {
                SerializedNonAggregableBlock nsblock = new SerializedNonAggregableBlock();
                nsblock.load(reader);
                nonAggregableBlocks.Add(nsblock);
            }
        }
    }    
    
    public static string message;


    /// <summary>
    /// Builds a SerializedToy from the current scene and writes it to path. Positions go through
    /// BlocksManager.Round before storing, and rotations are stored as eulerAngles.
    /// </summary>
    public static void SaveToFile(string path) {
        SerializedToy toy = new SerializedToy();

        foreach(GameObject aggregate in GameObject.FindGameObjectsWithTag("Aggregate")) {
            SerializedAggregate saggr = new SerializedAggregate();
            toy.aggregates.Add(saggr);

            // Treats every child transform of an aggregate as a block, so each child is expected
            // to carry a Block component.
            foreach(Transform child in aggregate.transform) {
                SerializedAggregableBlock sblock = new SerializedAggregableBlock();
                sblock.position = new SerializedVector3(BlocksManager.Round(child.position));
                sblock.rotation = new SerializedVector3(child.eulerAngles);                
                Block b = child.gameObject.GetComponent<Block>();
                sblock.type = (int)b.blockType;
                sblock.color = b.ColorIndex;
                sblock.id = b.BlockId;
                saggr.blocks.Add(sblock);
            }
            // Records only joints whose connected body is a single block. Joints with no connected
            // body, or to another aggregate, are skipped from this side.
            ConfigurableJoint[] joints = aggregate.GetComponents<ConfigurableJoint>();
            foreach(ConfigurableJoint joint in joints) {
                if(joint.connectedBody && !joint.connectedBody.GetComponent<Aggregate>()) {
                    Block conBlock = joint.connectedBody.GetComponent<Block>();
                    saggr.AddJointTo(conBlock.BlockId);
                }
            }
            
        }

        foreach(GameObject nonAggregable in GameObject.FindGameObjectsWithTag("Non-aggregable")) {
            SerializedNonAggregableBlock sblock = new SerializedNonAggregableBlock();
            sblock.position = new SerializedVector3(BlocksManager.Round(nonAggregable.transform.position));
            sblock.rotation = new SerializedVector3(nonAggregable.transform.eulerAngles);
            Block b = nonAggregable.GetComponent<Block>();
            // Both the wheel torque and the reactor force go into the one force slot.
            // LoadSerializedToy tells them apart by block type.
            if(b.blockType == BlockType.Wheel) {
                sblock.force = new SerializedVector3(b.memoryRelativeTorque);
            }
            else {
                sblock.force = new SerializedVector3(b.memoryRelativeForce);                
            }
            sblock.type = (int)b.blockType;
            sblock.color = b.ColorIndex;
            sblock.id = b.BlockId;
            
            toy.nonAggregableBlocks.Add(sblock);

            ConfigurableJoint[] joints = nonAggregable.GetComponents<ConfigurableJoint>();
            foreach(ConfigurableJoint joint in joints) {
                if(joint.connectedBody && !joint.connectedBody.GetComponent<Aggregate>()) {
                    Block conBlock = joint.connectedBody.GetComponent<Block>();
                    sblock.AddJointTo(conBlock.BlockId);
                }
                else if(joint.connectedBody && joint.connectedBody.GetComponent<Aggregate>()) {
                    Aggregate conAgg = joint.connectedBody.GetComponent<Aggregate>();
                    foreach(Transform child in conAgg.transform) {
                        Block conBlock = child.gameObject.GetComponent<Block>();
                        sblock.AddJointTo(conBlock.BlockId);
                        break;
                    }
                }
            }
        }
        
        
        {
            // Creates any missing folders. FileMode.Create overwrites an existing file, and
            // closing the writer flushes the buffered bytes.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            FileStream fileStream = new FileStream(path,FileMode.Create);
            {
                BinaryWriter writer = new BinaryWriter(fileStream);
                toy.save(writer);
                writer.Close();
                fileStream.Close();
            }
        }
    }

    /// <summary>
    /// Reads a toy from path and rebuilds it. Any exception while reading, such as a missing or
    /// truncated file, makes it return before manager.Clear runs, so the current scene is kept.
    /// </summary>
    public static void LoadFromFile(string path, BlocksManager manager) {
        bool errore = false;
        SerializedToy toy = new SerializedToy();
        try {
            FileStream fileStream = new FileStream(path,FileMode.Open);
            BinaryReader reader = new BinaryReader(fileStream);
            toy.load(reader);
            reader.Close();
        }
        catch(System.Exception) {
            errore = true;
        }
        if(errore) {return;}
        LoadSerializedToy(toy, manager);
    }
    
    /// <summary>
    /// Maps the enum value to a resource name, reads that TextAsset's bytes as a toy stream, and
    /// rebuilds the toy. It then calls FreezeInteraction on the manager, which LoadFromFile does
    /// not do. Read errors are swallowed and leave the scene unchanged.
    /// </summary>
    public static void LoadPrefab(ToyPrefab prefab, BlocksManager manager) {
        string toyprefab = string.Empty;
        bool errore = false;
        SerializedToy toy = new SerializedToy();
        switch(prefab) {
        case ToyPrefab.Devil:
            toyprefab = "toy-example-devil";
            break;
        case ToyPrefab.Mill:
            toyprefab = "toy-example-mill";
            break;
        case ToyPrefab.Shuttle:
            toyprefab = "toy-example-rocket";
            break;
        case ToyPrefab.Truck:
            toyprefab = "toy-example-monster";
            break;
		case ToyPrefab.Copter:
			toyprefab = "toy-example-copter";
			break;
        }
        try {
            TextAsset textAsset = Resources.Load(toyprefab) as TextAsset;
            Stream stream = new MemoryStream(textAsset.bytes);
            BinaryReader reader = new BinaryReader(stream);
            toy.load(reader);
            reader.Close();
            stream.Close();
        }
        catch(System.Exception) {
            errore = true;
        }
        if(errore) {return;}
        LoadSerializedToy(toy, manager);
        manager.FreezeInteraction();
    }
    
    /// <summary>
    /// Replaces the scene with the given toy. It clears the manager, instantiates aggregates, then
    /// stand-alone blocks, then calls UpdateAllNeighbors, and creates joints last, because joint
    /// lookups need every block to exist already.
    /// </summary>
    private static void LoadSerializedToy(SerializedToy toy, BlocksManager manager) {
        manager.Clear();
        
        // Maps each saved id to its newly spawned block. If a saved id appears twice, the later
        // block overwrites the earlier one.
        Dictionary<int,Block> dictionary = new Dictionary<int,Block>();

        foreach(SerializedAggregate saggr in toy.aggregates) {
            // A bare GameObject becomes the aggregate root; blocks are parented under it, and it
            // receives a Rigidbody once its children are in place.
            GameObject aggregate = new GameObject();
            aggregate.tag = "Aggregate";
            aggregate.AddComponent<Aggregate>();
            foreach(SerializedAggregableBlock sblock in saggr.blocks) {
                Block block = null;
                // Types other than Base and DemiCube leave block null, so they are skipped and
                // never registered.
                switch((BlockType)sblock.type) {
                case BlockType.Base:
                    block = (GameObject.Instantiate(manager.blockBase,BlocksManager.Round(toVector3(sblock.position)), Quaternion.Euler(toVector3(sblock.rotation))) as GameObject).GetComponent<Block>();
                    // Records the spawn pose as the block's initial pose, using the same rounded
                    // position it was instantiated at.
                    block.InitialPosition = BlocksManager.Round(toVector3(sblock.position));
                    block.InitialRotation = Quaternion.Euler(toVector3(sblock.rotation));
                    manager.PaintBlock(block,sblock.color);
                    break;
                case BlockType.DemiCube:
                    block = (GameObject.Instantiate(manager.blockDemicube,BlocksManager.Round(toVector3(sblock.position)), Quaternion.Euler(toVector3(sblock.rotation))) as GameObject).GetComponent<Block>();
                    block.InitialPosition = BlocksManager.Round(toVector3(sblock.position));
                    block.InitialRotation = Quaternion.Euler(toVector3(sblock.rotation));
                    manager.PaintBlock(block,sblock.color);
                    break;
                }
                // Registers the block under its old saved id for joint lookup, and gives it a
                // fresh id from the manager.
                if(block) {
                    dictionary[sblock.id] = block;
                    block.BlockId = manager.NextBlockId;
                    manager.AddToDictionary(block);
                    block.transform.parent = aggregate.transform;
                }
            }
            // Mass equals the saved block count, for example 3 for a three-block aggregate, and
            // gravity is turned off on this body.
            Rigidbody rigidb = aggregate.AddComponent<Rigidbody>();
            rigidb.useGravity = false;
            rigidb.mass = saggr.blocks.Count;
        }
        
        foreach(SerializedNonAggregableBlock sblock in toy.nonAggregableBlocks) {
            Block block = null;
            switch((BlockType)sblock.type) {
            case BlockType.Reactor:
                block = (GameObject.Instantiate(manager.blockReactor,BlocksManager.Round(toVector3(sblock.position)), Quaternion.Euler(toVector3(sblock.rotation))) as GameObject).GetComponent<Block>();
                block.InitialPosition = BlocksManager.Round(toVector3(sblock.position));
                block.InitialRotation = Quaternion.Euler(toVector3(sblock.rotation));
                manager.PaintBlock(block,sblock.color);
                // Reactors get the saved vector back as a relative force, and wheels get it as a
                // relative torque.
                block.constantForce.relativeForce = sblock.force.toVector3();
                break;
            case BlockType.Wheel:
                block = (GameObject.Instantiate(manager.blockWheel,BlocksManager.Round(toVector3(sblock.position)), Quaternion.Euler(toVector3(sblock.rotation))) as GameObject).GetComponent<Block>();
                block.InitialPosition = BlocksManager.Round(toVector3(sblock.position));
                block.InitialRotation = Quaternion.Euler(toVector3(sblock.rotation));
                manager.PaintBlock(block,sblock.color);
                block.constantForce.relativeTorque = sblock.force.toVector3();
                // The sign of the torque's y picks the wheel's scale on z. For example, y = -10
                // gives (-1.75, 0.25, 1.75), while y = 0 or more gives a z of -1.75.
                if(sblock.force.y < 0.0) {
                    block.transform.localScale = new Vector3(-1.75f, 0.25f, 1.75f);
                }
                else {
                    block.transform.localScale = new Vector3(-1.75f, 0.25f, -1.75f);                    
                }
                break;
            }
            if(block) {
                dictionary[sblock.id] = block;
                block.BlockId = manager.NextBlockId;
                manager.AddToDictionary(block);
            }
        }
        
        
        // Runs after every block is registered and before any joint is created.
        manager.UpdateAllNeighbors();
    
        foreach(SerializedAggregate saggr in toy.aggregates) {
            // Finds the aggregate's rigidbody through its first saved block's parent, so that
            // block must have been spawned and present in the dictionary. Each of these joints is
            // created with BlockType.Base.
            if(saggr.blocks.Count > 0) {
                int aggregableId = saggr.blocks[0].id;
                Block aggregable = dictionary[aggregableId];
                Rigidbody aggrigidb = aggregable.transform.parent.rigidbody;
                foreach(int id in saggr.joints) {
                    Block block = dictionary[id];
                    manager.createJoint(aggrigidb,block.rigidbody,BlockType.Base);
                }
            }
        }
        foreach(SerializedNonAggregableBlock sblock in toy.nonAggregableBlocks) {
            foreach(int id in sblock.joints) {
                Block toBlock = dictionary[id];
                Block fromBlock = dictionary[sblock.id];
                // Blocks tagged "Aggregable" stand for their whole aggregate, matching how
                // SaveToFile stored aggregate joints, so the joint goes to the parent's rigidbody.
                if(toBlock.tag == "Aggregable") {
                    Rigidbody aggrigidb = toBlock.transform.parent.rigidbody;
                    manager.createJoint(fromBlock.rigidbody,aggrigidb,fromBlock.blockType);
                }
                else {
                    // If the target is a reactor, the joint uses Reactor. Otherwise it uses the
                    // source's type, so a wheel joined to a wheel gives Wheel, and a reactor
                    // joined to a wheel gives Reactor.
                    if(toBlock.blockType == BlockType.Reactor) {
                        manager.createJoint(fromBlock.rigidbody,toBlock.rigidbody,toBlock.blockType);
                    }
                    else {
                        manager.createJoint(fromBlock.rigidbody,toBlock.rigidbody,fromBlock.blockType);
                    }
                }
            }
        }
        
    }
    
    /// <summary>
    /// Does the same float narrowing as SerializedVector3.toVector3.
    /// </summary>
    private static Vector3 toVector3(SerializedVector3 vector) {
        return new Vector3((float)vector.x,(float)vector.y,(float)vector.z);
    }
    
    
    
}
