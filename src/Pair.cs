/*
 * Holds two values of independent types as a mutable, serializable pair whose equality and hash
 * both depend on the two components.
 */
using System;

namespace bravevex
{
	//Pair класс.
	[Serializable]
	public class Pair<X, Y>
	{
		// Внутреннее поле, содержащее первый элемент пары.
		X x;
		// Внутреннее поле, содержащее второй элемент пары.
		Y y;
		// Конструктор для создания параметризованного объекта пары.
		public Pair (X first, Y second)
		{
			x = first;
			y = second;
		}
		
		public Pair() { }
		// Возвращает первую часть пары.
		public X first 
		{
			get { return x; }
			set { x = value; }
		}
		// Возвращает вторую часть пары.
		public Y second 
		{
			get { return y; }
			set { y = value; }
		}
		
		// Проверяет, являются ли объекты "равными".
		public override bool Equals(object obj)
		{
			// "Если объект является null, вернуть false".
			if(obj == null) return false;
			// "Если объекты одинаковы возвращаем true".
			if (obj == this) return true;
			// "Если объекты не одинаковы".
			Pair<X, Y> other = obj as Pair<X, Y>;
			// "Если объекты не сравнимы, вернуть false".
			if (other == null) return false;
			// "Если все сравнимо".
			return (first == null && other.first == null || first != null && first.Equals(other.first))
				&& (second == null && other.second == null || second != null && second.Equals(other.second));
		}
		
		/// <summary>
		/// Sums the component hashes, counting null as 0, so equal pairs hash alike; swapped values
		/// of one type collide, as (1, 2) and (2, 1) with ints both give 3, which Equals still
		/// tells apart.
		/// </summary>
		public override int GetHashCode ()
		{
			//------Порождаем хэш код------
			int hc = 0;
			
			if (first != null)
				hc += first.GetHashCode();
			if (second != null)
				hc += second.GetHashCode();
			
			return hc;
		}
	}
}
