/*
 * Provides a read-only list of model nodes with name lookup and a struct enumerator. The lookup
 * returns the first node whose name is equal by ordinal comparison. GetByName throws
 * KeyNotFoundException when no node matches.
 */
namespace Support
{
[System.Reflection.DefaultMember("Item")]
public class ModelNodeCollection : System.Collections.ObjectModel.ReadOnlyCollection<ModelNode>{
	internal ModelNodeCollection(System.Collections.Generic.IList<ModelNode> list) : base(list){}
	
	public bool TryGetByName(string name, out ModelNode value){
		foreach (var item in Items){
			if(item.Name() == name){
				value = item;
				return true;
			}
		}
		value = null;
		return false;
	}
	
	public ModelNode GetByName(string name){
		ModelNode value;
		if(this.TryGetByName(name, out value))
			return value;
		throw new System.Collections.Generic.KeyNotFoundException();
	}
	

	/// <summary>
	/// The value-type enumerator starts at -1, so Current is valid only after MoveNext returns
	/// true.
	/// </summary>
	public ModelNodeEnumerator GetNodeEnumerator(){
		return new ModelNodeEnumerator(this);
	}

	public struct ModelNodeEnumerator : System.Collections.Generic.IEnumerator<ModelNode>, System.IDisposable, System.Collections.IEnumerator{
		internal ModelNodeEnumerator(ModelNodeCollection modelNodeCollection){
			collection = modelNodeCollection;
			position = -1;
		}

		/// <summary>
		/// Reads by index on every call, and MoveNext rechecks Count, so changes to the underlying
		/// list show through.
		/// </summary>
		public ModelNode Current{ get{ return collection[position]; } }

		public bool MoveNext(){
			position++;
			return position < collection.Count;
		}

		public void Dispose(){}

		object System.Collections.IEnumerator.Current{ get{ return collection[position]; } }

		void System.Collections.IEnumerator.Reset(){ position = -1; }

		private readonly ModelNodeCollection collection;
		private int position;
	}
}
}
