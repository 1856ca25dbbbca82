/*
 * Checks two helpers from Util.Common. The first test feeds entity types into a DtoBuilder, which
 * walks their property types and names one DTO per class. It then compiles the builder's text with
 * LocalServer.Compile and inspects the loaded assembly by reflection. The second test drives the
 * static IocHelper container through constructor injection, factory registration, singleton
 * registration, removal and clearing. That container is shared process state, so the test clears
 * it before and after use.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Util.Common;
using Xunit;

namespace Util.Tests
{
    /// <summary>
    /// Order reaches Customer through Buyer and Item through a generic list, so resolving Order
    /// alone brings in both; Hidden is internal and must not appear in the generated DTO.
    /// </summary>
    public class Order
    {
        public int Id { get; set; }
        public Customer Buyer { get; set; }
        public List<Item> Items { get; set; }
        internal string Hidden { get; set; }
    }

    public class Customer
    {
        public string Name { get; set; }
        /// <summary>
        /// Points back to Order, forming a cycle; the generated CustomerDto must hold OrderDto[]
        /// here, as the test checks.
        /// </summary>
        public Order[] Orders { get; set; }
        public Uri Link { get; set; }
    }

    public class Item
    {
        public decimal Price { get; set; }
    }

    namespace Other
    {
        /// <summary>
        /// Shares its simple name with Util.Tests.Item, which forces the builder to choose a
        /// different DTO name for it.
        /// </summary>
        public class Item
        {
            public DateTime? When { get; set; }
        }
    }

    public class DtoIocTests
    {
        [Fact]
        public void DtoCodeCompilesAndKeepsPublicProperties()
        {
            DtoBuilder builder = new DtoBuilder();
            // Only Order and Other.Item are passed in; Customer and Item get names because they
            // are reached through Order's properties.
            builder.ResolveType(typeof(Order));
            builder.ResolveType(typeof(Other.Item));
            Assert.Equal("OrderDto", builder.GetDtoName(typeof(Order)));
            Assert.Equal("CustomerDto", builder.GetDtoName(typeof(Customer)));
            Assert.Equal("ItemDto", builder.GetDtoName(typeof(Item)));
            // The second class named Item gets a numeric suffix, because ItemDto is already taken
            // by the one found first.
            Assert.Equal("Item1Dto", builder.GetDtoName(typeof(Other.Item)));
            // Framework types such as string and Uri get no DTO and keep their own type in
            // generated properties.
            Assert.Null(builder.GetDtoName(typeof(string)));
            Assert.Null(builder.GetDtoName(typeof(Uri)));

            // The builder's text holds only class declarations, so it is wrapped in a namespace
            // here; the random file name keeps runs from colliding.
            string dll = LocalServer.Compile("namespace Dtos {\n" + builder + "}", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dll"));
            Assembly dtos = Assembly.LoadFrom(dll);
            Type order = dtos.GetType("Dtos.OrderDto");
            // Only public properties are copied, in declaration order, so the internal Hidden is
            // absent.
            Assert.Equal(new[] { "Id", "Buyer", "Items" }, Array.ConvertAll(order.GetProperties(), p => p.Name));
            Assert.Equal(dtos.GetType("Dtos.CustomerDto"), order.GetProperty("Buyer").PropertyType);
            // Generic arguments and array element types are rewritten to their DTOs as well.
            Assert.Equal(typeof(List<>).MakeGenericType(dtos.GetType("Dtos.ItemDto")), order.GetProperty("Items").PropertyType);
            Assert.Equal(order.MakeArrayType(), dtos.GetType("Dtos.CustomerDto").GetProperty("Orders").PropertyType);
            Assert.Equal(typeof(Uri), dtos.GetType("Dtos.CustomerDto").GetProperty("Link").PropertyType);
            Assert.Equal(typeof(DateTime?), dtos.GetType("Dtos.Item1Dto").GetProperty("When").PropertyType);
        }

        public class Context { }

        public class Repository { public Context Db; public Repository(Context db) { Db = db; } }

        public class Service
        {
            public Context Context; public Repository Repository;
            public Service(Context context, Repository repository) { Context = context; Repository = repository; }
        }

        public interface IClock { }

        public class Clock : IClock { }

        [Fact]
        public void ResolvesConstructorsFactoriesAndSingletons()
        {
            IocHelper.Clear();
            IocHelper.Register<Context, Service>();
            IocHelper.Register<Context, Repository>();
            Assert.True(IocHelper.IsRegister<Service>());
            Context context = new Context();
            // The Context passed here goes to Service and is also threaded into the Repository
            // built for Service's second parameter, so both share it.
            Service service = IocHelper.Resolve<Service>(context);
            Assert.Same(context, service.Context);
            Assert.Same(context, service.Repository.Db);
            // Repository is built fresh on each resolve, not cached.
            Assert.NotSame(service.Repository, IocHelper.Resolve<Service>(context).Repository);

            // The true argument makes the factory's first result be reused; without it, as for
            // Clock below, every resolve calls the factory again.
            IocHelper.Register<IClock>(() => new Clock(), true);
            Assert.Same(IocHelper.Resolve<IClock>(), IocHelper.Resolve<IClock>());
            IocHelper.Register<Clock>(() => new Clock());
            Assert.NotSame(IocHelper.Resolve<Clock>(), IocHelper.Resolve<Clock>());

            // Removing one registration leaves the others in place.
            IocHelper.Remove<IClock>();
            Assert.False(IocHelper.IsRegister<IClock>());
            Assert.True(IocHelper.IsRegister<Clock>());
            IocHelper.Clear();
            Assert.False(IocHelper.IsRegister<Service>());
            // After Clear, Service still resolves through its constructor, but with a newly built
            // Context because no argument is given.
            Assert.NotSame(context, IocHelper.Resolve<Service>().Context);
        }
    }
}
