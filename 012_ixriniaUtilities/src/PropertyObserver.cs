using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;

namespace ixrinia.Utilities
{
	/// <summary>
	/// Calls a handler when a named property of a source changes. It listens weakly, so the
	/// source does not keep the observer alive; the owner keeps the observer in a field.
	/// </summary>
	public class PropertyObserver<TPropertySource> : IWeakEventListener where TPropertySource : INotifyPropertyChanged
	{
		private readonly Dictionary<string, Action<TPropertySource>> m_PropertyNameToHandlerMap = new Dictionary<string, Action<TPropertySource>>();
		private readonly WeakReference m_PropertySourceRef;

		public PropertyObserver(TPropertySource propertySource)
		{
			if (propertySource == null)
				throw new ArgumentNullException(nameof(propertySource));

			m_PropertySourceRef = new WeakReference(propertySource);
		}

		/// <summary>
		/// Calls handler with the source each time the property named by expression changes.
		/// Returns this observer, so registrations can be chained.
		/// </summary>
		public PropertyObserver<TPropertySource> RegisterHandler(Expression<Func<TPropertySource, object>> expression, Action<TPropertySource> handler)
		{
			if (handler == null)
				throw new ArgumentNullException(nameof(handler));

			string propertyName = GetPropertyName(expression);
			var propertySource = GetPropertySource();
			if (propertySource != null)
			{
				m_PropertyNameToHandlerMap[propertyName] = handler;
				PropertyChangedEventManager.AddListener(propertySource, this, propertyName);
			}
			return this;
		}

		public PropertyObserver<TPropertySource> UnregisterHandler(Expression<Func<TPropertySource, object>> expression)
		{
			string propertyName = GetPropertyName(expression);
			var propertySource = GetPropertySource();
			if (propertySource != null && m_PropertyNameToHandlerMap.Remove(propertyName))
			{
				PropertyChangedEventManager.RemoveListener(propertySource, this, propertyName);
			}
			return this;
		}

		private static string GetPropertyName(Expression<Func<TPropertySource, object>> expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// Value-type properties arrive boxed, inside a Convert node.
			System.Linq.Expressions.Expression body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
			if (body is MemberExpression member)
				return member.Member.Name;

			throw new ArgumentException("The expression must name a property of the source, like p => p.Name.", nameof(expression));
		}

		private TPropertySource GetPropertySource()
		{
			object target = m_PropertySourceRef.Target;
			return target == null ? default(TPropertySource) : (TPropertySource)target;
		}

		bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if (managerType != typeof(PropertyChangedEventManager))
				return false;

			string propertyName = ((PropertyChangedEventArgs)e).PropertyName;
			var propertySource = (TPropertySource)sender;

			// An empty name means that every property changed.
			if (String.IsNullOrEmpty(propertyName))
			{
				foreach (var handler in new List<Action<TPropertySource>>(m_PropertyNameToHandlerMap.Values))
					handler(propertySource);
			}
			else if (m_PropertyNameToHandlerMap.TryGetValue(propertyName, out var handler))
			{
				handler(propertySource);
			}
			return true;
		}
	}
}
