/*
 * Keeps a static stack of providers whose top is the ambient Current, plus a per-instance list of
 * service objects searched by type. Push returns a token whose first Dispose pops the stack; later
 * Dispose calls do nothing. With an empty stack, Current is a shared provider with no services, so
 * lookups through it return null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using ixrinia.Utilities.Collections;
using System.Runtime.Remoting;

namespace ixrinia.Utilities
{
	public class ServiceProvider : IServiceProvider
	{
		private sealed class Wrapper : MarshalByRefObject
		{
			public ImmutableStack<IServiceProvider> Value { get; set; }
		}

		private sealed class PopWhenDisposed : IDisposable
		{
			private bool disposed = false;
			
			public void Dispose()
			{
				if (disposed) return;
				Pop();
				disposed = true;
			}			
		}

		private static readonly ServiceProvider s_NullServiceProvider = new ServiceProvider();
		private static readonly Stack<IServiceProvider> s_ServiceProviderStack = new Stack<IServiceProvider>();

		public static IServiceProvider Current
		{
			get
			{
				return s_ServiceProviderStack.Count > 0 ?
					s_ServiceProviderStack.Peek() : s_NullServiceProvider;
			}
		}

		public static IDisposable Push(IServiceProvider serviceProvider)
		{
			s_ServiceProviderStack.Push(serviceProvider);
			return new PopWhenDisposed();
		}

		private static void Pop()
		{
			s_ServiceProviderStack.Pop();
		}

		private readonly List<object> m_Services = new List<object>();

		readonly object m_ServicesLock = new object();

		public ServiceProvider()
		{
		}

		public ServiceProvider(params object[] services)
		{
			AddServices(services);
		}

		public void AddServices(params object[] services)
		{
			foreach (object service in services)
				AddService(service);
		}

		public void AddService(object service)
		{
			lock (m_ServicesLock)
			{
				// A null service is rejected before anything is added.
				if (service == null)
					throw new ArgumentNullException("service");

				m_Services.Add(service);
			}
		}

		public void RemoveService(object service)
		{
			lock (m_ServicesLock)
			{
				m_Services.Remove(service);
			}
		}

		public virtual object GetService(Type serviceType)
		{
			lock (m_ServicesLock)
			{
				// The first added service assignable to the requested type wins, so adding order
				// decides among matches; e.g. two services implementing the same interface yield
				// the one added earlier.
				foreach (object service in m_Services)
					if (serviceType.IsInstanceOfType(service))
						return service;
			}

			return null;
		}
	}
}
