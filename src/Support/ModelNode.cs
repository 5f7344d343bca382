/*
 * Represents a node in a model hierarchy, with its name, index, parent, local and world
 * transforms, and meshes. Children are held in a private list and exposed as a read-only wrapper
 * that AddChild replaces. AddChild sets neither parent nor index on the child.
 */
namespace Support
{
public sealed class ModelNode{
	
	private System.Collections.Generic.List<ModelNode> childNodes = new System.Collections.Generic.List<ModelNode>();
	
	/// <summary>
	/// Starts as a wrapper over an empty list that is separate from childNodes. The first AddChild
	/// replaces it with a wrapper over childNodes.
	/// </summary>
	private ModelNodeCollection children;
	public ModelNodeCollection Children(){ return children; }
	public void Children(ModelNodeCollection v){ children = v; }
	
	private int index;
	public int Index(){ return index; }
	public void Index(int v){ index = v; }
	
	private string name;
	public string Name(){ return name; }
	public void Name(string v){ name = v; }
	
	
	private System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.ModelMesh> meshes=new System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.ModelMesh>();
	
	private ModelNode parent;
	public ModelNode Parent(){ return parent; }
	public void Parent(ModelNode v){ parent = v; }
	
	private Microsoft.Xna.Framework.Matrix transform;
	public Microsoft.Xna.Framework.Matrix Transform(){ return transform; }
	public void Transform(Microsoft.Xna.Framework.Matrix v){ transform = v; }
	
	internal Microsoft.Xna.Framework.Matrix WorldTransform(){ return worldTransform; }
	internal void WorldTransform(Microsoft.Xna.Framework.Matrix v){ worldTransform = v; }
	private Microsoft.Xna.Framework.Matrix worldTransform;
	
	public ModelNode(){
		this.Children(new ModelNodeCollection(new System.Collections.Generic.List<ModelNode>()));
		meshes=new System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.ModelMesh>();
	}
	
	internal void AddMesh(Microsoft.Xna.Framework.Graphics.ModelMesh value){
		meshes.Add(value);
	}
	
	/// <summary>
	/// Wrappers handed out after the first call are views over the same list, so they also show
	/// children added later.
	/// </summary>
	public void AddChild(ModelNode value){
		childNodes.Add(value);
		this.Children(new ModelNodeCollection(childNodes));
	}
}
}
