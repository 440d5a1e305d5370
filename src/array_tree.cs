/*
 * Assigns integer ids to named nodes kept in a flat list, each node carrying its parent's id and a
 * full name built by joining ancestor names with the delimiter '/'.
 */
using System;

namespace bravevex
{
	//
	// Представляет собой дерево размещения однотипных данных в то количество массивов сколько потребуется для хранения
	//	всех данных. Для каждых данных используется один уникальный идентификационный номер по которому можно получить данные
	//  в соответствующем через конструктора массиве.
	//
	public class array_tree
	{
		System.Collections.ArrayList items;
		char delimiter_symbol;
		
		public array_tree()
		{
			items = new System.Collections.ArrayList();
			delimiter_symbol = '/';
		}
		
		//
		// Builds full_name.
		//
		public int Add(int i_new_parent_id, string str_new_name )
		{
			array_tree_item new_item = new array_tree_item();
			
			
			// The id is the first empty slot in items or, when none is found, the index the item
			// will get when appended, so the returned id always equals its position.
			new_item.Id = items.Count;
			for(int i = 0; i < items.Count; i++)
			{
				if(items[i] == null)
				{
					new_item.Id = i;
					break;
				}
			}
			
			new_item.name = str_new_name;
			//
			// Если каталог родительский установлен - обновим текущий полный путь, иначе - оставим.
			//
			new_item.full_name = str_new_name;
			new_item.parent_id = -1;
			// An out-of-range or empty parent id makes the node a root, with full_name equal to
			// its name and parent_id -1. For example Add(-1, a) returns 0 with full name a, then
			// Add(0, b) returns 1 with a/b.
			if(i_new_parent_id > -1 && i_new_parent_id < items.Count && items[i_new_parent_id] != null)
			{
				new_item.full_name = ((array_tree_item)items[i_new_parent_id]).full_name + this.delimiter_symbol + new_item.name;
				new_item.parent_id = i_new_parent_id;
			}
			
			if(new_item.Id < items.Count)
			{
				items[new_item.Id] = new_item;
			}
			else
			{
				items.Add( new_item );
			}
			
			
			return new_item.Id;
		}
		
		
		class array_tree_item
		{
			public int Id;
			
			public string name;
			public string full_name;
			
			public int parent_id;
		}
	}
}
